/*
 * Wraps a TreeNodeLayout that is set up once in the constructor and passes bytes through it in two
 * stages: UpdateRegistry handles an input segment and BuildBuilder yields the closing bytes.
 * SearchPlugin runs both stages in order and joins their outputs.
 */
using System;
using System.IO;
namespace Mivoza.Pdf.NetStandard
{
internal class MethodSerializer
{
private TreeNodeLayout lastVariable;
public MethodSerializer(bool lastVariable, byte[] valuesPosition, byte[] variableCache)
{
this.lastVariable = new TreeNodeLayout();
this.lastVariable.UpdateAspect(lastVariable, variableCache, valuesPosition);
// When the flag is set, the third array is fed through the layout immediately, and the bytes it
// returns are discarded.
if(lastVariable)
{
UpdateRegistry(variableCache, 0, variableCache.Length);
}
}
internal byte[] UpdateRegistry(byte[] lastVariable)
{
return UpdateRegistry(lastVariable, 0, lastVariable.Length);
}
internal byte[] UpdateRegistry(byte[] lastVariable, int valuesPosition, int variableCache)
{
int overwrite = this.lastVariable.CopyAction(variableCache);
byte[] registry = null;
// If CopyAction returns zero or less, registry stays null; that null is passed to QuoteResource
// and returned to the caller.
if(overwrite > 0)
{
registry = new byte[overwrite];
}
this.lastVariable.QuoteResource(lastVariable, valuesPosition, variableCache, registry, 0);
return registry;
}
internal byte[] BuildBuilder()
{
byte[] query = new byte[lastVariable.CopyStream(0)];
int kernelPosition = 0;
kernelPosition = lastVariable.SplitQueue(query, 0);
if(kernelPosition != query.Length)
{
byte[] verificationNode = new byte[kernelPosition];
Array.Copy(query, 0, verificationNode, 0, kernelPosition);
return verificationNode;
}
return query;
}
internal byte[] SearchPlugin(byte[] lastVariable)
{
using(MemoryStream idColumnNumber = new MemoryStream())
{
byte[] registry = UpdateRegistry(lastVariable, 0, lastVariable.Length);
if(registry != null)
{
if(registry.Length > 0)
{
idColumnNumber.Write(registry, 0, registry.Length);
}
}
try
{
byte[] syntax = BuildBuilder();
idColumnNumber.Write(syntax, 0, syntax.Length);
}
catch
{}
return idColumnNumber.ToArray();
}
}
}
}
