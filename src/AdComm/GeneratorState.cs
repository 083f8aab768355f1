namespace AdComm 
{
  /// <summary>
  /// Byte-backed, so a default GeneratorState is Idle (0).
  /// </summary>
  public enum GeneratorState : byte {
    Idle = 0x0,
    Stopped = Idle, // second name: the runner and GeneratorModel call the not-running state Stopped.
    Running = 0x1,
    Complete = 0x2,
    Claiming = 0x3,
  }
}
