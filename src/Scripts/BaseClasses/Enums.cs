/// <summary>
/// Lock categories for BaseTool items, and the kinds of step transition.
/// </summary>
public enum LockType { None, Foods, Decora }

public enum StepTransition { None, FadeInOut }
