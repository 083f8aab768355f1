namespace AdComm 
{
  /// <summary>
  /// Byte-backed, so a default GeneratorState is Idle (0).
  /// </summary>
  public enum GeneratorState : byte {
    Idle = 0x0,
    Running = 0x1,
    Complete = 0x2,
    Claiming = 0x3,
  }
}
