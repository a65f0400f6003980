/*
 * Wraps a non-null instance with a flag saying whether disposing the wrapper also disposes the
 * instance. The null-tolerant extension methods let a field hold a possibly null wrapper and still
 * be read or swapped in one call.
 */
namespace ZALRIVO.Common {
	using System;

	public static class AutoDisposeReference2Helper {
		public static T GetInstanceWithFallback<T>(this AutoDisposeReference2<T> autoDisposeReference, Func<T> fallback) where T : class {
			if (autoDisposeReference!=null) {
				T instance = autoDisposeReference.Instance;

				if (instance!=null) {
					return instance;
				}
			}

			return fallback();
		}

		/// <summary>
		/// Disposes the old wrapper first, which disposes its instance only if that wrapper had
		/// autoDispose, and returns null when newInstance is null.
		/// </summary>
		public static AutoDisposeReference2<T> Replace<T>(this AutoDisposeReference2<T> autoDisposeReference, T newInstance, bool autoDispose) where T : class {
			if (autoDisposeReference!=null) {
				autoDisposeReference.Dispose();
			}

			return AutoDisposeReference2<T>.Create(newInstance, autoDispose);
		}
	}

	public class AutoDisposeReference2<T> : AbstractDisposable where T : class {
		public T Instance { get; private set; }

		private readonly bool autoDispose;

		/// <summary>
		/// Returns null for a null instance, so "no value" is represented by a null wrapper.
		/// </summary>
		public static AutoDisposeReference2<T> Create(T instance, bool autoDispose) {
			if (instance!=null) {
				return new AutoDisposeReference2<T>(instance, autoDispose);
			}

			return null;
		}

		public AutoDisposeReference2(T instance, bool autoDispose) {
			Instance=instance;

			this.autoDispose = autoDispose;
		}

		protected override void Dispose(bool disposing) {
			if (disposing && autoDispose) {
				IDisposable disposable = Instance as IDisposable;

				// Cleared before disposing so the wrapper no longer hands out the disposed object;
				// without autoDispose the reference is kept.
				Instance = null;

				if (disposable!=null) {
					disposable.Dispose();
				}
			}
		}
	}
}
