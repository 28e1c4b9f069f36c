namespace Shared.Common.Common;

/// <summary>
/// Progress of an IProgressTask; no task reports any detail yet.
/// </summary>
public class ProgressReport;
