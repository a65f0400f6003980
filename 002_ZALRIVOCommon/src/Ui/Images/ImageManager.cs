using System;
using System.Collections.Generic;
using ZALRIVO.Common.Helpers;
using ZALRIVO.Common.Logging;

namespace ZALRIVO.Common.Ui.Images {
	/// <summary>
	///   A class that manages images
	/// </summary>
	public class ImageManager {
		/// <summary>
		///   Adds an image handler for the specified <see cref="IRenderContext" />
		/// </summary>
		/// <typeparam name="TRenderContext"> The <see cref="IRenderContext" /> </typeparam>
		/// <param name="imageHandler"> The handler to add </param>
		public static bool RegisterImageHandler<TRenderContext>(IImageHandler imageHandler)
			where TRenderContext : IRenderContext {
			lock (imageHandlerByRenderContextType) {
				List<IImageHandler> list;
				if (!imageHandlerByRenderContextType.TryGetValue(typeof(TRenderContext), out list)) {
					list = new List<IImageHandler>();
					imageHandlerByRenderContextType.Add(typeof(TRenderContext), list);
				}
				// Duplicates are not checked, so the same handler added twice is listed twice.
				// Handlers are tried in registration order, and the first match wins.
				list.Add(imageHandler);
			}
			return true;
		}

		/// <summary>
		///   Creates an empty image with the specified width and height
		/// </summary>
		/// <typeparam name="TRenderContext"> The <see cref="IRenderContext" /> </typeparam>
		/// <param name="width"> The width of the created image </param>
		/// <param name="height"> The height of the created image </param>
		/// <returns> An <see cref="IImage" /> </returns>
		public IImage Create<TRenderContext>(uint width, uint height) where TRenderContext : IRenderContext {
			lock (imageHandlerByRenderContextType) {
				List<IImageHandler> list;
				// Only the exact TRenderContext is looked up here; base types are not searched.
				if (imageHandlerByRenderContextType.TryGetValue(typeof(TRenderContext), out list)) {
					foreach (var imageHandler in list) {
						if (imageHandler.CanCreate) {
							return imageHandler.Create(width, height);
						}
					}
					Logger.Error("None of the registered image handlers for render contexts of type '{0}' is able to create blank images", typeof(TRenderContext));
					return null;
				}
			}
			// Reached only when no handler list exists for the type at all.
			Logger.Error("No image handler registered for render contexts of type '{0}'", typeof(TRenderContext));
			return null;
		}

		/// <summary>
		///   Enumerates the image handlers registered with the specified <see cref="IRenderContext" />
		/// </summary>
		/// <typeparam name="TRenderContext"> The <see cref="IRenderContext" /> </typeparam>
		/// <returns> An enumeration of image handlers </returns>
		public static IEnumerable<IImageHandler> EnumerateImageHandlers<TRenderContext>() {
			// Because this is an iterator, the lock is taken on the first MoveNext and held until
			// enumeration ends or the enumerator is disposed. Other threads cannot register in the
			// meantime, and registering from the same thread inside the loop changes the list
			// being enumerated, which throws.
			lock (imageHandlerByRenderContextType) {
				List<IImageHandler> list;
				if (imageHandlerByRenderContextType.TryGetValue(typeof(TRenderContext), out list)) {
					foreach (var imageHandler in list) {
						yield return imageHandler;
					}
				}
			}
		}

		/// <summary>
		///   Enumerates the image handlers registered with the type of the specified <see cref="IRenderContext" /> or any of
		///   the types in its type path
		/// </summary>
		public static IEnumerable<IImageHandler> EnumerateImageHandlers(IRenderContext renderContext) {
			lock (imageHandlerByRenderContextType) {
				// Types are visited in the order the helper yields them, so handlers on earlier
				// types take precedence over those on later ones.
				foreach (var type in TypeHelpers.EnumerateTypePathTopToBottom(renderContext.GetType())) {
					List<IImageHandler> list;
					if (imageHandlerByRenderContextType.TryGetValue(type, out list)) {
						foreach (var imageHandler in list) {
							yield return imageHandler;
						}
					}
				}
			}
		}

		/// <summary>
		///   Gets the image handler for the specified image and render context
		/// </summary>
		/// <typeparam name="TRenderContext"> The <see cref="IRenderContext" /> </typeparam>
		/// <param name="image"> The image </param>
		/// <returns> An <see cref="IImageHandler" /> </returns>
		public static IImageHandler GetImageHandler<TRenderContext>(IImage image) {
			lock (imageHandlerByRenderContextType) {
				List<IImageHandler> list;
				if (imageHandlerByRenderContextType.TryGetValue(typeof(TRenderContext), out list)) {
					foreach (var imageHandler in list) {
						if (imageHandler.CanHandleImage(image)) {
							return imageHandler;
						}
					}
				}
			}
			// Null means no handler matched; unlike Create, nothing is logged.
			return null;
		}

		/// <summary>
		///   Gets the image handler for the specified image and render context
		/// </summary>
		/// <returns> An <see cref="IImageHandler" /> </returns>
		public static IImageHandler GetImageHandler(IRenderContext renderContext, IImage image) {
			lock (imageHandlerByRenderContextType) {
				foreach (var type in TypeHelpers.EnumerateTypePathTopToBottom(renderContext.GetType())) {
					List<IImageHandler> list;
					if (imageHandlerByRenderContextType.TryGetValue(type, out list)) {
						foreach (var imageHandler in list) {
							if(imageHandler.CanHandleImage(image)) {
								return imageHandler;
							}
						}
					}
				}
			}
			return null;
		}

		/// <summary>
		/// The registry is static, so every instance shares the same handlers.
		/// </summary>
		public ImageManager() {}

		/// <summary>
		///   All image handlers grouped by the render context type they are registered with
		/// </summary>
		static readonly Dictionary<Type, List<IImageHandler>> imageHandlerByRenderContextType =
			new Dictionary<Type, List<IImageHandler>>();
	}
}
