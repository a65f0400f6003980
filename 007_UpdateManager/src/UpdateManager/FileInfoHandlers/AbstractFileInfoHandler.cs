/*
 * Maps each file info type to one handler in a shared static registry, so a handler is chosen by
 * the exact runtime type of a file info.
 */
using System;
using System.Collections.Generic;
using UpdateManager.FileFormats;

namespace UpdateManager.FileInfoHandlers
{
    public abstract class AbstractFileInfoHandler
    {
        private static readonly Dictionary<Type, AbstractFileInfoHandler> Handlers = new Dictionary<Type, AbstractFileInfoHandler>();

        public abstract int ProcessNewFile(AbstractFileInfo fileInfo);

        public static void RegisterFileInfoHandler<TFileInfo>(AbstractFileInfoHandler handler)
            where TFileInfo : AbstractFileInfo
        {
            // Dictionary.Add throws ArgumentException if the type already has a handler.
            Handlers.Add(typeof(TFileInfo), handler);
        }

        public static bool GetHandler<TFileInfo>(out AbstractFileInfoHandler handler)
            where TFileInfo : AbstractFileInfo
        {
            return Handlers.TryGetValue(typeof(TFileInfo), out handler);
        }

        public static bool GetHandler(AbstractFileInfo fileInfo, out AbstractFileInfoHandler handler)
        {
            // Exact type match: a subclass of a registered type finds no handler, and a null
            // fileInfo throws.
            return Handlers.TryGetValue(fileInfo.GetType(), out handler);
        }
    }
}
