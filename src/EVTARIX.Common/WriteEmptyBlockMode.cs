namespace EVTARIX.Common
{
  /// <summary>
  /// Write empty block mode.
  /// </summary>
  public enum WriteEmptyBlockMode
  {
    /// <summary>
    /// Default is 0, so an unset field reads as Default.
    /// </summary>
    Default,
    Skip,
    Write,
  }
}
