/*
 * Carries a component source and an integer id as drag data: Obtain writes both into one shared
 * singleton and hands that same instance to DragDataHelper.
 */
namespace Metadata
{
	internal class PooledEntryKey : DragDataHelper<PooledEntryKey>
	{
		public static void Obtain(IComponentSource entry, int entryId)
		{
			// Every call reuses the one instance, so earlier drag data is overwritten.
			PooledEntryKey key = SingletonBase<PooledEntryKey>.Instance();
			key.SetEntry(entry);
			key.SetEntryId(entryId);
			DragDataHelper<PooledEntryKey>.SetDragData(key);
		}

		public IComponentSource Entry()
		{
			return this.entry;
		}

		private void SetEntry(IComponentSource entry)
		{
			this.entry = entry;
		}

		public int EntryId()
		{
			return this.entryId;
		}

		private void SetEntryId(int entryId)
		{
			this.entryId = entryId;
		}

		private IComponentSource entry;

		private int entryId;
	}
}
