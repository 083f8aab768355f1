namespace AdComm 
{
  using System;
  
  /// <summary>
  /// These are bit flags and can combine, e.g. Unlocked | New = 0x6. Enum.HasFlag is missing in
  /// .NET 3.5, so test bits with (state &amp; flag) != 0.
  /// </summary>
  [System.FlagsAttribute]
  public enum UnlockState : byte {
    None = 0x0,
    Locked = 0x1,
    Unlocked = 0x2,
    New = 0x4,
    Hidden = 0x8,
  }
}
