/*
 * Abstract base that holds either one ViewStream, or three ViewStreams paired with three
 * ConnectionCollections, stored at the slots named by the static index fields. The static
 * SplitQueue overloads pick the concrete subclass by argument count: the three-stream form goes to
 * StubInvoker and a single stream goes to XmlFileManager.
 */
using System;

namespace Mivoza.Pdf.NetStandard
{
  internal abstract class MethodService
  {
    internal const int lastVariable = 0;

    internal const int valuesPosition = 1;

    /// <summary>
    /// These indices select the slots of the stream and collection arrays.
    /// </summary>
    internal static readonly int variableCache = 2;
    /// <summary>
    /// Has no initializer, so it is 0; the single-stream constructor therefore stores its stream in
    /// slot 0, the same slot categoryDisposed selects.
    /// </summary>
    internal static readonly int variableLength;
    internal static readonly int userDataID = 1;
    internal static readonly int categoryDisposed = 0;

    internal ConnectionCollection[] nodePosition;
    internal ViewStream[] sessionCollection;

    /// <summary>
    /// Each subclass supplies its own value; nothing in this base reads it.
    /// </summary>
    internal abstract int QuoteResource
    {
      get;
    }

    protected internal MethodService( ViewStream stream )
    {
      this.sessionCollection = new ViewStream[ 1 ];
      // Single-stream instances carry no collections, so nodePosition stays null and must be
      // null-checked before indexing.
      this.nodePosition = null;
      this.sessionCollection[ MethodService.variableLength ] = stream;
    }

    protected internal MethodService( ViewStream firstStream, ViewStream secondStream, ViewStream thirdStream, ConnectionCollection firstCollection, ConnectionCollection secondCollection, ConnectionCollection thirdCollection )
    {
      this.sessionCollection = new ViewStream[ 3 ];
      this.nodePosition = new ConnectionCollection[ 3 ];
      this.sessionCollection[ MethodService.categoryDisposed ] = firstStream;
      this.sessionCollection[ MethodService.userDataID ] = secondStream;
      this.sessionCollection[ MethodService.variableCache ] = thirdStream;
      this.nodePosition[ MethodService.categoryDisposed ] = firstCollection;
      this.nodePosition[ MethodService.userDataID ] = secondCollection;
      this.nodePosition[ MethodService.variableCache ] = thirdCollection;
    }

    /// <summary>
    /// Holds the platform line separator, for example "\r\n" on Windows and "\n" on Unix-like
    /// systems.
    /// </summary>
    internal static readonly string parentColor = System.Environment.NewLine;

    internal static MethodService SplitQueue( ViewStream firstStream, ViewStream secondStream, ViewStream thirdStream, ConnectionCollection firstCollection, ConnectionCollection secondCollection, ConnectionCollection thirdCollection )
    {
      return StubInvoker.SplitQueue( firstStream, secondStream, thirdStream, firstCollection, secondCollection, thirdCollection );
    }

    internal static MethodService SplitQueue( ViewStream stream )
    {
      return XmlFileManager.SplitQueue( stream );
    }
  }
}
