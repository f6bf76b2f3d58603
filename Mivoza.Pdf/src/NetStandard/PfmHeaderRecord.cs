namespace Mivoza.Pdf.NetStandard
{
	internal class PfmHeaderRecord
	{
		/// <summary>
		/// Field types and order match PfmHeader one for one. The constructor sets nothing, so
		/// numbers start at 0 and queryToken at null.
		/// </summary>
		internal ushort lastNames;
		internal ulong childUrl;
		internal byte[] queryToken;
		internal ushort lineSet;
		internal ushort reasonDisposed;
		internal ushort variableInitialized;
		internal ushort pathEnabled;
		internal ushort lockID;
		internal ushort fontCache;
		internal ushort keywordsHandle;
		internal byte urlAvailable;
		internal byte logList;
		internal byte rootCancel;
		internal ushort captionCount;
		internal byte parentVariable;
		internal ushort currentOutput;
		internal ushort node;
		internal byte currentLine;
		internal ushort syncObjectID;
		internal ushort firstId;
		internal byte categoryEnabled;
		internal byte namesEnabled;
		internal byte previousPropStore;
		internal byte rootNode;
		internal ushort optionsHeader;
		internal ulong namesPosition;
		internal ulong keywordsPosition;
		internal ulong sessionDisposed;
		internal ulong timerMap;
		internal ushort childLock;
		internal ulong sessionSet;
		internal ulong currentGenerator;
		internal ulong previousNames;
		internal ulong managerLength;
		internal ulong firstUrl;
		internal ulong parentCaption;

		public PfmHeaderRecord()
		{
		}
	}
}
