/*
 * Tracks progress operations by id in one dictionary that also serves as the lock object. Begin
 * creates an entry, the work methods change its Total and Done, and End removes it. Every change
 * calls the abstract OnProgressChanged while the lock is still held, so a subclass's handler runs
 * inside the lock. A sub-progress copies its parent's log domain and is recorded in the parent's
 * set of sub ids, and ids are handed out from a counter that skips ids still in use.
 */
namespace ZALRIVO.Common {
	using System;
	using System.Collections.Generic;

	public abstract class AbstractProgressMonitor : IProgressMonitor {
		/// <summary>
		/// Per-operation record; only Total and Done change after construction.
		/// </summary>
		private class ProgressInfo {
			/// <summary>
			/// Stays null until the first AddSubProgress, so operations without children allocate
			/// no set.
			/// </summary>
			private HashSet<uint> subProgressIds;

			public uint ParentProgressId { get; private set; }
			public Guid LogDomainId { get; private set; }
			public string Description { get; private set; }

			public uint Total { get; set; }
			public uint Done { get; set; }

			public ProgressInfo(uint parentProgressId, Guid logDomainId, string description) {
				ParentProgressId = parentProgressId;
				LogDomainId = logDomainId;
				Description = description;
			}

			public void AddSubProgress(uint progressId) {
				if (subProgressIds!=null) {
					subProgressIds.Add(progressId);
				}
				else {
					subProgressIds=new HashSet<uint>(new[] {progressId});
				}
			}

			public void RemoveSubProgress(uint progressId) {
				if (subProgressIds!=null) {
					subProgressIds.Remove(progressId);
				}
			}

			/// <summary>
			/// Yields nothing when no sub-progress was ever added.
			/// </summary>
			public IEnumerable<uint> EnumerateSubProgressIds() {
				if (subProgressIds!=null) {
					foreach (uint subProgressId in subProgressIds) {
						yield return subProgressId;
					}
				}
			}
		}

		/// <summary>
		/// Holds live operations only; End removes the entry, so later calls with that id find
		/// nothing.
		/// </summary>
		private readonly Dictionary<uint,ProgressInfo> progressInfosById = new Dictionary<uint,ProgressInfo>();
		/// <summary>
		/// Starts at 1, while top-level Begin calls pass 0 as the parent id.
		/// </summary>
		private uint nextProgressId = 1;

		protected AbstractProgressMonitor() {
		}

		protected abstract void OnProgressChanged(uint progressId, uint total, uint done);

		protected uint GetNextProgressId() {
			// The increment happens inside the lock, so concurrent calls get distinct ids.
			uint result;

			// Same lock as every other access, and Monitor locks are reentrant, so
			// Begin(parentProgressId, ...) may call this while already holding it.
			lock (progressInfosById) {
				result = nextProgressId++;

				// Skips ids still registered, e.g. if the counter is 5 and ids 5 and 6 are live,
				// the result is 7 and the counter is left at 8.
				if (progressInfosById.ContainsKey(result)) {
					do {
						result = nextProgressId++;
					}
					while (progressInfosById.ContainsKey(result));
				}
			}

			return result;
		}

		public uint Begin(string descriptionFormat, params object[] parameters) {
			uint progressId = GetNextProgressId();

			// Top-level operation: parent 0 and an empty log domain.
			ProgressInfo progressInfo = new ProgressInfo(0, Guid.Empty, String.Format(descriptionFormat, parameters));

			lock (progressInfosById) {
				progressInfosById.Add(progressId, progressInfo);
			}

			return progressId;
		}

		public uint Begin(Guid logDomainId, string descriptionFormat, params object[] parameters) {
			uint progressId = GetNextProgressId();

			ProgressInfo progressInfo = new ProgressInfo(0, logDomainId, String.Format(descriptionFormat, parameters));

			lock (progressInfosById) {
				progressInfosById.Add(progressId, progressInfo);
			}

			return progressId;
		}

		/// <summary>
		/// The parent lookup, id allocation and both registrations happen under one lock, so the
		/// parent cannot be ended in between; an unknown or already ended parent id throws
		/// ArgumentException.
		/// </summary>
		public uint Begin(uint parentProgressId, string descriptionFormat, params object[] parameters) {
			lock (progressInfosById) {
				ProgressInfo progressInfo;

				if (!progressInfosById.TryGetValue(parentProgressId, out progressInfo)) {
					throw new ArgumentException(String.Format("Invalid parent progress id '{0}'", parentProgressId));
				}

				uint progressId = GetNextProgressId();

				// The child inherits the parent's log domain rather than taking one as a
				// parameter.
				ProgressInfo subProgressInfo = new ProgressInfo(parentProgressId, progressInfo.LogDomainId, String.Format(descriptionFormat, parameters));

				progressInfosById.Add(progressId, subProgressInfo);
				progressInfo.AddSubProgress(progressId);

				return progressId;
			}
		}

		/// <summary>
		/// Unknown or already ended ids are ignored, no change notification is raised, and success
		/// does not affect what happens.
		/// </summary>
		public void End(uint progressId, bool success) {
			lock (progressInfosById) {
				ProgressInfo progressInfo;

				if (progressInfosById.TryGetValue(progressId, out progressInfo)) {
					progressInfosById.Remove(progressId);
				}
			}
		}

		public void SetTotalWork(uint progressId, uint totalWork) {
			lock (progressInfosById) {
				ProgressInfo progressInfo;

				if (progressInfosById.TryGetValue(progressId, out progressInfo)) {
					// Notifies only when the value actually differs.
					if (progressInfo.Total!=totalWork) {
						progressInfo.Total=totalWork;

						OnProgressChanged(progressId, progressInfo.Total, progressInfo.Done);
					}
				}
			}
		}

		public void AddWork(uint progressId, uint addedWork) {
			// Zero is ignored with no lock taken and no notification.
			if (addedWork>0) {
				lock (progressInfosById) {
					ProgressInfo progressInfo;
	
					if (progressInfosById.TryGetValue(progressId, out progressInfo)) {
						progressInfo.Total+=addedWork;
	
						OnProgressChanged(progressId, progressInfo.Total, progressInfo.Done);
					}
				}
			}
		}

		/// <summary>
		/// Done accumulates without being checked against Total, e.g. Total 10 and Done 8 followed
		/// by Report(id, 5) gives Done 13.
		/// </summary>
		public void Report(uint progressId, uint finishedWork) {
			if (finishedWork>0) {
				lock (progressInfosById) {
					ProgressInfo progressInfo;
	
					if (progressInfosById.TryGetValue(progressId, out progressInfo)) {
						progressInfo.Done+=finishedWork;
	
						OnProgressChanged(progressId, progressInfo.Total, progressInfo.Done);
					}
				}
			}
		}

		/// <summary>
		/// Sets absolute values; the done/total check runs before the lookup, so invalid arguments
		/// throw even for an unknown id. Going from 3/8 to Update(id, 3, 10) changes only Total and
		/// raises one notification.
		/// </summary>
		public void Update(uint progressId, uint done, uint total) {
			if (done>total) {
				throw new ArgumentException("'done' mustn't be greater than 'total'");
			}

			lock (progressInfosById) {
				ProgressInfo progressInfo;

				if (progressInfosById.TryGetValue(progressId, out progressInfo)) {
					bool changed = false;

					if (progressInfo.Done!=done) {
						progressInfo.Done=done;
						changed=true;
					}

					if (progressInfo.Total!=total) {
						progressInfo.Total=total;
						changed=true;
					}

					if (changed) {
						OnProgressChanged(progressId, progressInfo.Total, progressInfo.Done);
					}
				}
			}
		}

		/// <summary>
		/// Returns null for unknown or already ended ids.
		/// </summary>
		public string GetDescription(uint progressId) {
			lock (progressInfosById) {
				ProgressInfo progressInfo;

				if (progressInfosById.TryGetValue(progressId, out progressInfo)) {
					return progressInfo.Description;
				}
			}

			return null;
		}
	}
}
