using System;

namespace ZALRIVO.Common
{
  public interface IProgressMonitor
  {
    /// <summary>
    /// Begins a top-level progress and returns its id, which later calls take.
    /// </summary>
    uint Begin(Guid logDomainId, string descriptionFormat, params object[] parameters);

    /// <summary>
    /// Begins a child progress nested under an existing id.
    /// </summary>
    uint Begin(uint parentProgressId, string descriptionFormat, params object[] parameters);

    void End(uint progressId, bool success);

    void SetTotalWork(uint progressId, uint totalWork);

    void AddWork(uint progressId, uint addedWork);

    void Report(uint progressId, uint finishedWork);

    void Update(uint progressId, uint done, uint total);

    string GetDescription(uint progressId);
  }
}
