namespace AdComm 
{
  using System;
  
  /// <summary>
  /// These are bit flags and can combine, e.g. Unlocked | New = 0x6. Enum.HasFlag is missing in
  /// .NET 3.5, so test bits with (state &amp; flag) != 0.
  /// A generator goes Hidden -> Visible (shown, locked) -> Unlocked | ShowCelebration (New badge).
  /// Visible is Locked plus a bit of its own, with Hidden as GeneratorModel's default, rather than
  /// Visible = Locked with a Locked default: that also works, but then no generator is ever hidden
  /// and visible conditions are never consulted.
  /// </summary>
  [System.FlagsAttribute]
  public enum UnlockState : byte {
    None = 0x0,
    Locked = 0x1,
    Unlocked = 0x2,
    New = 0x4,
    Hidden = 0x8,
    Visible = 0x11,
    Purchased = 0x20,
    // Second names the callers use: the celebration the runner sets is the New badge the views read.
    ShowCelebration = New,
    ACTIVE = New,
    HIDDEN = Hidden,
    LOCKED = Locked,
  }
}
