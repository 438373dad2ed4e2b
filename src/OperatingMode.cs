/// <summary>
/// Modes a machine can be in.
/// </summary>
public enum OperatingMode { visual, moving, stopped, building };
