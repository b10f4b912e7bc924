namespace APIConnectorEngine.Dalnebex
{
  using APIConnectorInterfaces.Exceptions;

  /// <summary>
  /// This type of exception is to be thrown when encountering a problem when
  /// generating the GarvovexView load script. "APIConnectorEngine" knows about
  /// this type of exception and will generate an appropriate error response.
  /// </summary>
  ///
  /// N.B.
  /// This class was created, as it's an exception *to* throw - but the
  /// old class Interfaces.Exceptions.QvScriptError was also an exception *to* throw - i.e.
  /// both classes were missing the word "Exception" at the end of the name.
  ///
  /// Because the old class Interfaces.Exceptions.QvScriptError had already been
  /// "used" by some connectors - I named this class a little differently...
  internal class QVScriptError:DalnebexException
  {
    /// <summary>
    /// Derives from DalnebexException so the engine can map it to an error response.
    /// </summary>
    internal QVScriptError(string msg): base(msg) { }
  }
}
