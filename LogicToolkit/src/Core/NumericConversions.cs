/*
 * Converts numeric values read through IValueGetter, either widening them into a generic T or
 * narrowing and sign-changing them into an IValueSetter. Two static lookup tables map each source
 * type to the target types it may go to, one table for each direction. IsImplicitConversion and
 * IsExplicitConversion answer from those tables. TryGetValueAs and TryCopyValue do the conversion:
 * they branch first on the source's reported type and then on the target type, and their branches
 * cover exactly the pairs listed in the matching table. The tables are built once in the static
 * constructor, and the class only reads them afterwards.
 */
using System;
using System.Collections.Generic;
using LogicToolkit;
using Unity.Collections.LowLevel.Unsafe;

namespace Core {
    [IgnoreGenerator]
    static class NumericConversions {
        /// <summary>
        /// Maps a source type to the target types TryGetValueAs can widen it into. It lists no
        /// same-type pairs, and it has no entries for double, decimal, nint or nuint as sources, so
        /// those sources have no widening here at all.
        /// </summary>
        private static readonly Dictionary<Type, HashSet<Type>> compatibleImms;
        /// <summary>
        /// Maps a source type to the target types TryCopyValue can cast it into. For every source,
        /// this set shares no type with the source's set in compatibleImms, so each pair belongs to
        /// at most one table. For example, int→long appears only in compatibleImms, and long→int
        /// appears only here.
        /// </summary>
        private static readonly Dictionary<Type, HashSet<Type>> compatibleSetters;

        /// <summary>
        /// Runs once, before the first use of the class. Nothing in this class writes to either
        /// dictionary after this point, so every later lookup is a plain read.
        /// </summary>
        static NumericConversions() {
            // Each entry here must match a branch in TryGetValueAs. If a pair is added here
            // without a branch, IsImplicitConversion reports true while TryGetValueAs still
            // returns false for it. If a branch is added without an entry, callers that check the
            // table first never reach that branch.
            compatibleImms = new() {
                [typeof(sbyte)] = new() { typeof(short), typeof(int), typeof(long), typeof(float), typeof(double), typeof(decimal), typeof(nint) },
                [typeof(byte)] = new() { typeof(short), typeof(ushort), typeof(int), typeof(uint), typeof(long), typeof(ulong), typeof(float), typeof(double), typeof(decimal), typeof(nint), typeof(nuint) },
                [typeof(short)] = new() { typeof(int), typeof(long), typeof(float), typeof(double), typeof(decimal), typeof(nint) },
                [typeof(ushort)] = new() { typeof(int), typeof(uint), typeof(long), typeof(ulong), typeof(float), typeof(double), typeof(decimal), typeof(nint), typeof(nuint) },
                [typeof(int)] = new() { typeof(long), typeof(float), typeof(double), typeof(decimal), typeof(nint) },
                [typeof(uint)] = new() { typeof(long), typeof(ulong), typeof(float), typeof(double), typeof(decimal), typeof(nuint) },
                [typeof(long)] = new() { typeof(float), typeof(double), typeof(decimal) },
                [typeof(ulong)] = new() { typeof(float), typeof(double), typeof(decimal) },
                [typeof(char)] = new() { typeof(ushort), typeof(int), typeof(uint), typeof(long), typeof(ulong), typeof(float), typeof(double), typeof(decimal), typeof(nint), typeof(nuint) },
                [typeof(float)] = new() { typeof(double) },
            };
            // Each entry here must match a branch in TryCopyValue, in the same way as
            // compatibleImms matches TryGetValueAs. This includes the cross-sign pairs such as
            // sbyte→byte and uint→int, which only reinterpret bits.
            compatibleSetters = new() {
                [typeof(sbyte)] = new() { typeof(byte), typeof(ushort), typeof(uint), typeof(ulong), typeof(char), typeof(nuint) },
                [typeof(byte)] = new() { typeof(sbyte), typeof(char) },
                [typeof(short)] = new() { typeof(sbyte), typeof(byte), typeof(ushort), typeof(uint), typeof(ulong), typeof(char), typeof(nuint) },
                [typeof(ushort)] = new() { typeof(sbyte), typeof(byte), typeof(short), typeof(char) },
                [typeof(int)] = new() { typeof(sbyte), typeof(byte), typeof(short), typeof(ushort), typeof(uint), typeof(ulong), typeof(char), typeof(nuint) },
                [typeof(uint)] = new() { typeof(sbyte), typeof(byte), typeof(short), typeof(ushort), typeof(int), typeof(char), typeof(nint) },
                [typeof(long)] = new() { typeof(sbyte), typeof(byte), typeof(short), typeof(ushort), typeof(int), typeof(uint), typeof(ulong), typeof(char), typeof(nint), typeof(nuint) },
                [typeof(ulong)] = new() { typeof(sbyte), typeof(byte), typeof(short), typeof(ushort), typeof(int), typeof(uint), typeof(long), typeof(char), typeof(nint), typeof(nuint) },
                [typeof(char)] = new() { typeof(sbyte), typeof(byte), typeof(short) },
                [typeof(float)] = new() { typeof(sbyte), typeof(byte), typeof(short), typeof(ushort), typeof(int), typeof(uint), typeof(long), typeof(ulong), typeof(char), typeof(decimal), typeof(nint), typeof(nuint) },
                [typeof(double)] = new() { typeof(sbyte), typeof(byte), typeof(short), typeof(ushort), typeof(int), typeof(uint), typeof(long), typeof(ulong), typeof(float), typeof(char), typeof(decimal), typeof(nint), typeof(nuint) },
                [typeof(decimal)] = new() { typeof(sbyte), typeof(byte), typeof(short), typeof(ushort), typeof(int), typeof(uint), typeof(long), typeof(ulong), typeof(float), typeof(double), typeof(char), typeof(nint), typeof(nuint) },
                [typeof(nint)] = new() { typeof(sbyte), typeof(byte), typeof(short), typeof(ushort), typeof(int), typeof(uint), typeof(ulong), typeof(char), typeof(nuint) },
                [typeof(nuint)] = new() { typeof(sbyte), typeof(byte), typeof(short), typeof(ushort), typeof(int), typeof(uint), typeof(long), typeof(char), typeof(nint) },
            };
        }
        /// <summary>
        /// Returns false when the source type has no entry, and also when a equals b, because no
        /// set contains its own key. For example, (int, long) gives true, (long, int) gives false
        /// and (int, int) gives false. A null a throws, because Dictionary.TryGetValue rejects null
        /// keys.
        /// </summary>
        public static bool IsImplicitConversion(Type a, Type b)
            => compatibleImms.TryGetValue(a, out var x) && x.Contains(b);
        
        /// <summary>
        /// Returns true only for the pairs listed in compatibleImms. A T equal to the source's own
        /// type is not among them, so reading an int as int returns false here. Every listed
        /// conversion is a C# implicit one, so none of them throws.
        /// </summary>
        public static bool TryGetValueAs<T>(IValueGetter imm, out T value) {
            // The source type is read once, and each branch then asks TryGetValueRaw for exactly
            // that type. The raw read therefore targets the same type the getter reported.
            Type tImm = imm.GetValueType();
            Type tTarget = typeof(T);
            // The && makes TryGetValueRaw run only after the type matches. If that raw read fails,
            // the else-if chain goes on comparing tImm against the other types, none of which can
            // match, so control reaches the default result below.
            if(tImm == typeof(sbyte) && imm.TryGetValueRaw(out sbyte target8s)) {
                // The assignment does the ordinary implicit widening. UnsafeUtility.As then
                // reinterprets the local by reference as T, so a concrete value can be returned
                // through the generic out parameter without boxing. The typeof test just before it
                // means T is short at this point, so the reinterpretation reads a short.
                if(tTarget == typeof(short)) { short cast = target8s; value = UnsafeUtility.As<short, T>(ref cast); return true; }
                if(tTarget == typeof(int)) { int cast = target8s; value = UnsafeUtility.As<int, T>(ref cast); return true; }
                if(tTarget == typeof(long)) { long cast = target8s; value = UnsafeUtility.As<long, T>(ref cast); return true; }
                if(tTarget == typeof(float)) { float cast = target8s; value = UnsafeUtility.As<float, T>(ref cast); return true; }
                if(tTarget == typeof(double)) { double cast = target8s; value = UnsafeUtility.As<double, T>(ref cast); return true; }
                // Converting an 8-bit integer to decimal is exact, as it is for every
                // integer-to-decimal case in this method.
                if(tTarget == typeof(decimal)) { decimal cast = target8s; value = UnsafeUtility.As<decimal, T>(ref cast); return true; }
                if(tTarget == typeof(nint)) { nint cast = target8s; value = UnsafeUtility.As<nint, T>(ref cast); return true; }
            } else if(tImm == typeof(byte) && imm.TryGetValueRaw(out byte targetu8)) {
                if(tTarget == typeof(short)) { short cast = targetu8; value = UnsafeUtility.As<short, T>(ref cast); return true; }
                if(tTarget == typeof(ushort)) { ushort cast = targetu8; value = UnsafeUtility.As<ushort, T>(ref cast); return true; }
                if(tTarget == typeof(int)) { int cast = targetu8; value = UnsafeUtility.As<int, T>(ref cast); return true; }
                if(tTarget == typeof(uint)) { uint cast = targetu8; value = UnsafeUtility.As<uint, T>(ref cast); return true; }
                if(tTarget == typeof(long)) { long cast = targetu8; value = UnsafeUtility.As<long, T>(ref cast); return true; }
                if(tTarget == typeof(ulong)) { ulong cast = targetu8; value = UnsafeUtility.As<ulong, T>(ref cast); return true; }
                if(tTarget == typeof(float)) { float cast = targetu8; value = UnsafeUtility.As<float, T>(ref cast); return true; }
                if(tTarget == typeof(double)) { double cast = targetu8; value = UnsafeUtility.As<double, T>(ref cast); return true; }
                if(tTarget == typeof(decimal)) { decimal cast = targetu8; value = UnsafeUtility.As<decimal, T>(ref cast); return true; }
                if(tTarget == typeof(nint)) { nint cast = targetu8; value = UnsafeUtility.As<nint, T>(ref cast); return true; }
                if(tTarget == typeof(nuint)) { nuint cast = targetu8; value = UnsafeUtility.As<nuint, T>(ref cast); return true; }
            } else if(tImm == typeof(short) && imm.TryGetValueRaw(out short target16s)) {
                if(tTarget == typeof(int)) { int cast = target16s; value = UnsafeUtility.As<int, T>(ref cast); return true; }
                if(tTarget == typeof(long)) { long cast = target16s; value = UnsafeUtility.As<long, T>(ref cast); return true; }
                if(tTarget == typeof(float)) { float cast = target16s; value = UnsafeUtility.As<float, T>(ref cast); return true; }
                if(tTarget == typeof(double)) { double cast = target16s; value = UnsafeUtility.As<double, T>(ref cast); return true; }
                if(tTarget == typeof(decimal)) { decimal cast = target16s; value = UnsafeUtility.As<decimal, T>(ref cast); return true; }
                if(tTarget == typeof(nint)) { nint cast = target16s; value = UnsafeUtility.As<nint, T>(ref cast); return true; }
            } else if(tImm == typeof(ushort) && imm.TryGetValueRaw(out ushort targetu16)) {
                if(tTarget == typeof(int)) { int cast = targetu16; value = UnsafeUtility.As<int, T>(ref cast); return true; }
                if(tTarget == typeof(uint)) { uint cast = targetu16; value = UnsafeUtility.As<uint, T>(ref cast); return true; }
                if(tTarget == typeof(long)) { long cast = targetu16; value = UnsafeUtility.As<long, T>(ref cast); return true; }
                if(tTarget == typeof(ulong)) { ulong cast = targetu16; value = UnsafeUtility.As<ulong, T>(ref cast); return true; }
                if(tTarget == typeof(float)) { float cast = targetu16; value = UnsafeUtility.As<float, T>(ref cast); return true; }
                if(tTarget == typeof(double)) { double cast = targetu16; value = UnsafeUtility.As<double, T>(ref cast); return true; }
                if(tTarget == typeof(decimal)) { decimal cast = targetu16; value = UnsafeUtility.As<decimal, T>(ref cast); return true; }
                if(tTarget == typeof(nint)) { nint cast = targetu16; value = UnsafeUtility.As<nint, T>(ref cast); return true; }
                if(tTarget == typeof(nuint)) { nuint cast = targetu16; value = UnsafeUtility.As<nuint, T>(ref cast); return true; }
            } else if(tImm == typeof(int) && imm.TryGetValueRaw(out int target32s)) {
                if(tTarget == typeof(long)) { long cast = target32s; value = UnsafeUtility.As<long, T>(ref cast); return true; }
                // Widening int to float can lose precision because float holds a 24-bit
                // significand. For example, 16777217 becomes 16777216f. The same rounding applies
                // to the uint, long and ulong branches that convert to float.
                if(tTarget == typeof(float)) { float cast = target32s; value = UnsafeUtility.As<float, T>(ref cast); return true; }
                if(tTarget == typeof(double)) { double cast = target32s; value = UnsafeUtility.As<double, T>(ref cast); return true; }
                if(tTarget == typeof(decimal)) { decimal cast = target32s; value = UnsafeUtility.As<decimal, T>(ref cast); return true; }
                if(tTarget == typeof(nint)) { nint cast = target32s; value = UnsafeUtility.As<nint, T>(ref cast); return true; }
            } else if(tImm == typeof(uint) && imm.TryGetValueRaw(out uint targetu32)) {
                if(tTarget == typeof(long)) { long cast = targetu32; value = UnsafeUtility.As<long, T>(ref cast); return true; }
                if(tTarget == typeof(ulong)) { ulong cast = targetu32; value = UnsafeUtility.As<ulong, T>(ref cast); return true; }
                if(tTarget == typeof(float)) { float cast = targetu32; value = UnsafeUtility.As<float, T>(ref cast); return true; }
                if(tTarget == typeof(double)) { double cast = targetu32; value = UnsafeUtility.As<double, T>(ref cast); return true; }
                if(tTarget == typeof(decimal)) { decimal cast = targetu32; value = UnsafeUtility.As<decimal, T>(ref cast); return true; }
                if(tTarget == typeof(nuint)) { nuint cast = targetu32; value = UnsafeUtility.As<nuint, T>(ref cast); return true; }
            } else if(tImm == typeof(long) && imm.TryGetValueRaw(out long target64s)) {
                if(tTarget == typeof(float)) { float cast = target64s; value = UnsafeUtility.As<float, T>(ref cast); return true; }
                // A long converted to double is rounded once it needs more than 53 bits. For
                // example, 9007199254740993 becomes 9007199254740992.0.
                if(tTarget == typeof(double)) { double cast = target64s; value = UnsafeUtility.As<double, T>(ref cast); return true; }
                if(tTarget == typeof(decimal)) { decimal cast = target64s; value = UnsafeUtility.As<decimal, T>(ref cast); return true; }
            } else if(tImm == typeof(ulong) && imm.TryGetValueRaw(out ulong targetu64)) {
                if(tTarget == typeof(float)) { float cast = targetu64; value = UnsafeUtility.As<float, T>(ref cast); return true; }
                if(tTarget == typeof(double)) { double cast = targetu64; value = UnsafeUtility.As<double, T>(ref cast); return true; }
                if(tTarget == typeof(decimal)) { decimal cast = targetu64; value = UnsafeUtility.As<decimal, T>(ref cast); return true; }
            } else if(tImm == typeof(char) && imm.TryGetValueRaw(out char targetChar)) {
                // A char widens to its UTF-16 code unit, so 'A' becomes 65 in every integral or
                // floating target below.
                if(tTarget == typeof(ushort)) { ushort cast = targetChar; value = UnsafeUtility.As<ushort, T>(ref cast); return true; }
                if(tTarget == typeof(int)) { int cast = targetChar; value = UnsafeUtility.As<int, T>(ref cast); return true; }
                if(tTarget == typeof(uint)) { uint cast = targetChar; value = UnsafeUtility.As<uint, T>(ref cast); return true; }
                if(tTarget == typeof(long)) { long cast = targetChar; value = UnsafeUtility.As<long, T>(ref cast); return true; }
                if(tTarget == typeof(ulong)) { ulong cast = targetChar; value = UnsafeUtility.As<ulong, T>(ref cast); return true; }
                if(tTarget == typeof(float)) { float cast = targetChar; value = UnsafeUtility.As<float, T>(ref cast); return true; }
                if(tTarget == typeof(double)) { double cast = targetChar; value = UnsafeUtility.As<double, T>(ref cast); return true; }
                if(tTarget == typeof(decimal)) { decimal cast = targetChar; value = UnsafeUtility.As<decimal, T>(ref cast); return true; }
                if(tTarget == typeof(nint)) { nint cast = targetChar; value = UnsafeUtility.As<nint, T>(ref cast); return true; }
                if(tTarget == typeof(nuint)) { nuint cast = targetChar; value = UnsafeUtility.As<nuint, T>(ref cast); return true; }
            } else if(tImm == typeof(float) && imm.TryGetValueRaw(out float target32f)) {
                // Float converts only to double in this method, and that widening is exact. Float
                // has no decimal branch here, since float→decimal can throw and is handled as a
                // setter copy instead.
                if(tTarget == typeof(double)) { double cast = target32f; value = UnsafeUtility.As<double, T>(ref cast); return true; }
            }
            // Reached when the source type has no branch, when the raw read failed, or when T is
            // not listed for that source. The out value is set to default(T), zero for numeric
            // types, so callers must check the return value instead of using value.
            value = default;
            return false;
        }
        
        /// <summary>
        /// Reads compatibleSetters in the same way IsImplicitConversion reads compatibleImms. The
        /// two tables share no pair, so for a given (a, b) at most one of the two methods returns
        /// true.
        /// </summary>
        public static bool IsExplicitConversion(Type a, Type b)
            => compatibleSetters.TryGetValue(a, out var x) && x.Contains(b);

        /// <summary>
        /// Returns whatever setter.TrySetValue returns, so false means either that the pair is not
        /// handled or that the setter refused the value. Widening pairs from compatibleImms are not
        /// handled here; an int source with a long setter returns false without calling the setter.
        /// The same-type pairs are not handled either.
        /// </summary>
        public static bool TryCopyValue(IValueGetter imm, IValueSetter setter) {
            Type tImm = imm.GetValueType();
            Type tSetter = setter.GetValueType();
            if(tImm == typeof(sbyte) && imm.TryGetValueRaw(out sbyte target8s)) {
                // Integral-to-integral casts here keep the low bits of the value, assuming the
                // default unchecked context. For example, sbyte -1 becomes byte 255, and for the
                // wider targets it is sign-extended to ushort 65535 or uint 4294967295.
                if(tSetter == typeof(byte)) { byte cast = (byte)target8s; return setter.TrySetValue(in cast); }
                if(tSetter == typeof(ushort)) { ushort cast = (ushort)target8s; return setter.TrySetValue(in cast); }
                if(tSetter == typeof(uint)) { uint cast = (uint)target8s; return setter.TrySetValue(in cast); }
                if(tSetter == typeof(ulong)) { ulong cast = (ulong)target8s; return setter.TrySetValue(in cast); }
                if(tSetter == typeof(char)) { char cast = (char)target8s; return setter.TrySetValue(in cast); }
                if(tSetter == typeof(nuint)) { nuint cast = (nuint)target8s; return setter.TrySetValue(in cast); }
            } else if(tImm == typeof(byte) && imm.TryGetValueRaw(out byte targetu8)) {
                if(tSetter == typeof(sbyte)) { sbyte cast = (sbyte)targetu8; return setter.TrySetValue(in cast); }
                if(tSetter == typeof(char)) { char cast = (char)targetu8; return setter.TrySetValue(in cast); }
            } else if(tImm == typeof(short) && imm.TryGetValueRaw(out short target16s)) {
                if(tSetter == typeof(sbyte)) { sbyte cast = (sbyte)target16s; return setter.TrySetValue(in cast); }
                if(tSetter == typeof(byte)) { byte cast = (byte)target16s; return setter.TrySetValue(in cast); }
                if(tSetter == typeof(ushort)) { ushort cast = (ushort)target16s; return setter.TrySetValue(in cast); }
                if(tSetter == typeof(uint)) { uint cast = (uint)target16s; return setter.TrySetValue(in cast); }
                if(tSetter == typeof(ulong)) { ulong cast = (ulong)target16s; return setter.TrySetValue(in cast); }
                if(tSetter == typeof(char)) { char cast = (char)target16s; return setter.TrySetValue(in cast); }
                if(tSetter == typeof(nuint)) { nuint cast = (nuint)target16s; return setter.TrySetValue(in cast); }
            } else if(tImm == typeof(ushort) && imm.TryGetValueRaw(out ushort targetu16)) {
                if(tSetter == typeof(sbyte)) { sbyte cast = (sbyte)targetu16; return setter.TrySetValue(in cast); }
                if(tSetter == typeof(byte)) { byte cast = (byte)targetu16; return setter.TrySetValue(in cast); }
                if(tSetter == typeof(short)) { short cast = (short)targetu16; return setter.TrySetValue(in cast); }
                if(tSetter == typeof(char)) { char cast = (char)targetu16; return setter.TrySetValue(in cast); }
            } else if(tImm == typeof(int) && imm.TryGetValueRaw(out int target32s)) {
                // Narrowing keeps the low bits. For example, 300 (0x12C) keeps 0x2C, so it becomes
                // sbyte 44 and byte 44, and -1 becomes byte 255 and ushort 65535.
                if(tSetter == typeof(sbyte)) { sbyte cast = (sbyte)target32s; return setter.TrySetValue(in cast); }
                if(tSetter == typeof(byte)) { byte cast = (byte)target32s; return setter.TrySetValue(in cast); }
                if(tSetter == typeof(short)) { short cast = (short)target32s; return setter.TrySetValue(in cast); }
                if(tSetter == typeof(ushort)) { ushort cast = (ushort)target32s; return setter.TrySetValue(in cast); }
                if(tSetter == typeof(uint)) { uint cast = (uint)target32s; return setter.TrySetValue(in cast); }
                if(tSetter == typeof(ulong)) { ulong cast = (ulong)target32s; return setter.TrySetValue(in cast); }
                if(tSetter == typeof(char)) { char cast = (char)target32s; return setter.TrySetValue(in cast); }
                if(tSetter == typeof(nuint)) { nuint cast = (nuint)target32s; return setter.TrySetValue(in cast); }
            } else if(tImm == typeof(uint) && imm.TryGetValueRaw(out uint targetu32)) {
                if(tSetter == typeof(sbyte)) { sbyte cast = (sbyte)targetu32; return setter.TrySetValue(in cast); }
                if(tSetter == typeof(byte)) { byte cast = (byte)targetu32; return setter.TrySetValue(in cast); }
                if(tSetter == typeof(short)) { short cast = (short)targetu32; return setter.TrySetValue(in cast); }
                if(tSetter == typeof(ushort)) { ushort cast = (ushort)targetu32; return setter.TrySetValue(in cast); }
                // Uint values above int.MaxValue wrap into negatives: 4294967295 becomes -1 and
                // 2147483648 becomes int.MinValue.
                if(tSetter == typeof(int)) { int cast = (int)targetu32; return setter.TrySetValue(in cast); }
                if(tSetter == typeof(char)) { char cast = (char)targetu32; return setter.TrySetValue(in cast); }
                if(tSetter == typeof(nint)) { nint cast = (nint)targetu32; return setter.TrySetValue(in cast); }
            } else if(tImm == typeof(long) && imm.TryGetValueRaw(out long target64s)) {
                if(tSetter == typeof(sbyte)) { sbyte cast = (sbyte)target64s; return setter.TrySetValue(in cast); }
                if(tSetter == typeof(byte)) { byte cast = (byte)target64s; return setter.TrySetValue(in cast); }
                if(tSetter == typeof(short)) { short cast = (short)target64s; return setter.TrySetValue(in cast); }
                if(tSetter == typeof(ushort)) { ushort cast = (ushort)target64s; return setter.TrySetValue(in cast); }
                if(tSetter == typeof(int)) { int cast = (int)target64s; return setter.TrySetValue(in cast); }
                if(tSetter == typeof(uint)) { uint cast = (uint)target64s; return setter.TrySetValue(in cast); }
                if(tSetter == typeof(ulong)) { ulong cast = (ulong)target64s; return setter.TrySetValue(in cast); }
                if(tSetter == typeof(char)) { char cast = (char)target64s; return setter.TrySetValue(in cast); }
                if(tSetter == typeof(nint)) { nint cast = (nint)target64s; return setter.TrySetValue(in cast); }
                if(tSetter == typeof(nuint)) { nuint cast = (nuint)target64s; return setter.TrySetValue(in cast); }
            } else if(tImm == typeof(ulong) && imm.TryGetValueRaw(out ulong targetU64)) {
                // A ulong above long.MaxValue wraps in the signed targets. For example,
                // ulong.MaxValue becomes -1 as sbyte, short, int or long.
                if(tSetter == typeof(sbyte)) { sbyte cast = (sbyte)targetU64; return setter.TrySetValue(in cast); }
                if(tSetter == typeof(byte)) { byte cast = (byte)targetU64; return setter.TrySetValue(in cast); }
                if(tSetter == typeof(short)) { short cast = (short)targetU64; return setter.TrySetValue(in cast); }
                if(tSetter == typeof(ushort)) { ushort cast = (ushort)targetU64; return setter.TrySetValue(in cast); }
                if(tSetter == typeof(int)) { int cast = (int)targetU64; return setter.TrySetValue(in cast); }
                if(tSetter == typeof(uint)) { uint cast = (uint)targetU64; return setter.TrySetValue(in cast); }
                if(tSetter == typeof(long)) { long cast = (long)targetU64; return setter.TrySetValue(in cast); }
                if(tSetter == typeof(char)) { char cast = (char)targetU64; return setter.TrySetValue(in cast); }
                if(tSetter == typeof(nint)) { nint cast = (nint)targetU64; return setter.TrySetValue(in cast); }
                if(tSetter == typeof(nuint)) { nuint cast = (nuint)targetU64; return setter.TrySetValue(in cast); }
            } else if(tImm == typeof(char) && imm.TryGetValueRaw(out char targetChar)) {
                if(tSetter == typeof(sbyte)) { sbyte cast = (sbyte)targetChar; return setter.TrySetValue(in cast); }
                if(tSetter == typeof(byte)) { byte cast = (byte)targetChar; return setter.TrySetValue(in cast); }
                if(tSetter == typeof(short)) { short cast = (short)targetChar; return setter.TrySetValue(in cast); }
            } else if(tImm == typeof(float) && imm.TryGetValueRaw(out float target32f)) {
                // Float-to-integral casts truncate toward zero, so 3.7f becomes 3 and -3.7f
                // becomes -3. In an unchecked context, NaN, infinity and out-of-range values give
                // an unspecified result of the target type rather than an error.
                if(tSetter == typeof(sbyte)) { sbyte cast = (sbyte)target32f; return setter.TrySetValue(in cast); }
                if(tSetter == typeof(byte)) { byte cast = (byte)target32f; return setter.TrySetValue(in cast); }
                if(tSetter == typeof(short)) { short cast = (short)target32f; return setter.TrySetValue(in cast); }
                if(tSetter == typeof(ushort)) { ushort cast = (ushort)target32f; return setter.TrySetValue(in cast); }
                if(tSetter == typeof(int)) { int cast = (int)target32f; return setter.TrySetValue(in cast); }
                if(tSetter == typeof(uint)) { uint cast = (uint)target32f; return setter.TrySetValue(in cast); }
                if(tSetter == typeof(long)) { long cast = (long)target32f; return setter.TrySetValue(in cast); }
                if(tSetter == typeof(ulong)) { ulong cast = (ulong)target32f; return setter.TrySetValue(in cast); }
                if(tSetter == typeof(char)) { char cast = (char)target32f; return setter.TrySetValue(in cast); }
                // Float-to-decimal throws OverflowException for NaN, infinity or values beyond
                // decimal's range. That exception leaves TryCopyValue instead of turning into a
                // false result. Magnitudes too small for decimal become 0.
                if(tSetter == typeof(decimal)) { decimal cast = (decimal)target32f; return setter.TrySetValue(in cast); }
                if(tSetter == typeof(nint)) { nint cast = (nint)target32f; return setter.TrySetValue(in cast); }
                if(tSetter == typeof(nuint)) { nuint cast = (nuint)target32f; return setter.TrySetValue(in cast); }
            } else if(tImm == typeof(double) && imm.TryGetValueRaw(out double target64f)) {
                if(tSetter == typeof(sbyte)) { sbyte cast = (sbyte)target64f; return setter.TrySetValue(in cast); }
                if(tSetter == typeof(byte)) { byte cast = (byte)target64f; return setter.TrySetValue(in cast); }
                if(tSetter == typeof(short)) { short cast = (short)target64f; return setter.TrySetValue(in cast); }
                if(tSetter == typeof(ushort)) { ushort cast = (ushort)target64f; return setter.TrySetValue(in cast); }
                if(tSetter == typeof(int)) { int cast = (int)target64f; return setter.TrySetValue(in cast); }
                if(tSetter == typeof(uint)) { uint cast = (uint)target64f; return setter.TrySetValue(in cast); }
                if(tSetter == typeof(long)) { long cast = (long)target64f; return setter.TrySetValue(in cast); }
                if(tSetter == typeof(ulong)) { ulong cast = (ulong)target64f; return setter.TrySetValue(in cast); }
                // Double-to-float rounds to the nearest float, and values beyond float's range
                // become positive or negative infinity rather than failing.
                if(tSetter == typeof(float)) { float cast = (float)target64f; return setter.TrySetValue(in cast); }
                if(tSetter == typeof(char)) { char cast = (char)target64f; return setter.TrySetValue(in cast); }
                // As with float, NaN, infinity or out-of-range doubles throw OverflowException
                // here, and the setter is not called.
                if(tSetter == typeof(decimal)) { decimal cast = (decimal)target64f; return setter.TrySetValue(in cast); }
                if(tSetter == typeof(nint)) { nint cast = (nint)target64f; return setter.TrySetValue(in cast); }
                if(tSetter == typeof(nuint)) { nuint cast = (nuint)target64f; return setter.TrySetValue(in cast); }
            } else if(tImm == typeof(decimal) && imm.TryGetValueRaw(out decimal targetDecimal)) {
                // Decimal-to-integral casts truncate toward zero and throw OverflowException
                // whenever the truncated value falls outside the target's range, whatever the
                // checked context. For example, 2.9m becomes 2, while 300m to sbyte or byte
                // throws.
                if(tSetter == typeof(sbyte)) { sbyte cast = (sbyte)targetDecimal; return setter.TrySetValue(in cast); }
                if(tSetter == typeof(byte)) { byte cast = (byte)targetDecimal; return setter.TrySetValue(in cast); }
                if(tSetter == typeof(short)) { short cast = (short)targetDecimal; return setter.TrySetValue(in cast); }
                if(tSetter == typeof(ushort)) { ushort cast = (ushort)targetDecimal; return setter.TrySetValue(in cast); }
                if(tSetter == typeof(int)) { int cast = (int)targetDecimal; return setter.TrySetValue(in cast); }
                if(tSetter == typeof(uint)) { uint cast = (uint)targetDecimal; return setter.TrySetValue(in cast); }
                if(tSetter == typeof(long)) { long cast = (long)targetDecimal; return setter.TrySetValue(in cast); }
                if(tSetter == typeof(ulong)) { ulong cast = (ulong)targetDecimal; return setter.TrySetValue(in cast); }
                if(tSetter == typeof(float)) { float cast = (float)targetDecimal; return setter.TrySetValue(in cast); }
                if(tSetter == typeof(double)) { double cast = (double)targetDecimal; return setter.TrySetValue(in cast); }
                if(tSetter == typeof(char)) { char cast = (char)targetDecimal; return setter.TrySetValue(in cast); }
                // The cast goes through long, so the overflow check is against long's range. The
                // long→nint step then keeps the low 32 bits when nint is 32 bits wide in an
                // unchecked context.
                if(tSetter == typeof(nint)) { nint cast = (nint)(long)targetDecimal; return setter.TrySetValue(in cast); }
                // The cast goes through ulong, so a decimal such as -1m throws OverflowException
                // at the ulong step. Values up to ulong.MaxValue pass, and on a 32-bit nuint only
                // their low 32 bits are kept.
                if(tSetter == typeof(nuint)) { nuint cast = (nuint)(ulong)targetDecimal; return setter.TrySetValue(in cast); }
            } else if(tImm == typeof(nint) && imm.TryGetValueRaw(out nint targetileft)) {
                if(tSetter == typeof(sbyte)) { sbyte cast = (sbyte)targetileft; return setter.TrySetValue(in cast); }
                if(tSetter == typeof(byte)) { byte cast = (byte)targetileft; return setter.TrySetValue(in cast); }
                if(tSetter == typeof(short)) { short cast = (short)targetileft; return setter.TrySetValue(in cast); }
                if(tSetter == typeof(ushort)) { ushort cast = (ushort)targetileft; return setter.TrySetValue(in cast); }
                // The result here depends on the width of nint in the running process. With a
                // 64-bit nint, a value above int.MaxValue keeps only its low 32 bits. With a
                // 32-bit nint, the value fits exactly.
                if(tSetter == typeof(int)) { int cast = (int)targetileft; return setter.TrySetValue(in cast); }
                if(tSetter == typeof(uint)) { uint cast = (uint)targetileft; return setter.TrySetValue(in cast); }
                // A negative nint is sign-extended, so -1 becomes 18446744073709551615 whichever
                // width nint has.
                if(tSetter == typeof(ulong)) { ulong cast = (ulong)targetileft; return setter.TrySetValue(in cast); }
                if(tSetter == typeof(char)) { char cast = (char)targetileft; return setter.TrySetValue(in cast); }
                if(tSetter == typeof(nuint)) { nuint cast = (nuint)targetileft; return setter.TrySetValue(in cast); }
            } else if(tImm == typeof(nuint) && imm.TryGetValueRaw(out nuint targetiright)) {
                if(tSetter == typeof(sbyte)) { sbyte cast = (sbyte)targetiright; return setter.TrySetValue(in cast); }
                if(tSetter == typeof(byte)) { byte cast = (byte)targetiright; return setter.TrySetValue(in cast); }
                if(tSetter == typeof(short)) { short cast = (short)targetiright; return setter.TrySetValue(in cast); }
                if(tSetter == typeof(ushort)) { ushort cast = (ushort)targetiright; return setter.TrySetValue(in cast); }
                if(tSetter == typeof(int)) { int cast = (int)targetiright; return setter.TrySetValue(in cast); }
                if(tSetter == typeof(uint)) { uint cast = (uint)targetiright; return setter.TrySetValue(in cast); }
                // With a 64-bit nuint, values above long.MaxValue wrap negative, so nuint.MaxValue
                // becomes -1. With a 32-bit nuint, the value is zero-extended and stays
                // non-negative.
                if(tSetter == typeof(long)) { long cast = (long)targetiright; return setter.TrySetValue(in cast); }
                if(tSetter == typeof(char)) { char cast = (char)targetiright; return setter.TrySetValue(in cast); }
                // This reinterprets the same bits as signed, so nuint.MaxValue becomes nint -1.
                if(tSetter == typeof(nint)) { nint cast = (nint)targetiright; return setter.TrySetValue(in cast); }
            }
            // Reached when the source type has no branch (for example a non-numeric getter), when
            // the raw read failed, or when the setter's type is not listed for that source. In all
            // of these cases the setter is not called.
            return false;
        }
    }
}
