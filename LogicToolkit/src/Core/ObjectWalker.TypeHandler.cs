namespace Core
{
    static partial class ObjectWalker<T0>
    {
        private abstract partial class TypeHandler
        {
            /// <summary>
            /// Visits the value in the slot at address. A value type is stored in the slot and is
            /// visited there. A reference type is read from the slot: a null reference is skipped,
            /// and an object already visited in this walk is skipped, so shared objects and cycles
            /// are visited once.
            /// </summary>
            public unsafe void TryVisit(WalkContext context, void* address)
            {
                if (!isValueType)
                {
                    var target = *(nint*)address;
                    if (target == 0) return;
                    if (!context.visitedAddresses.Add(target)) return;
                    address = (void*)target;
                }

                Visit(context, address);
            }
        }
    }
}
