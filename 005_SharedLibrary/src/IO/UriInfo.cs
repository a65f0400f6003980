/*
 * UriInfo puts one API over either a local path (FileInfo or DirectoryInfo) or an HTTP URL (a
 * template HttpWebRequest), covering metadata, streams, deletion, copy and move, listing, hashing
 * and change watching. The constructors fix SchemeType, and they set IsDirectory from a trailing
 * separator before any query or fragment. Most members then switch on SchemeType and throw
 * NotSupportedException for schemes they cannot serve; writing works only on the file scheme.
 * Streams handed out by Create, OpenRead and OpenWrite are recorded so that Close, CloseAll and
 * Dispose can release them, and HTTP metadata is fetched lazily into nullable fields until Refresh
 * clears them. Copy, move, delete and hash runs share one ProcessEventArgs passed by ref. They
 * raise OnProcessEvent for progress, throttled by DelayToEvent, and route each failure to
 * OnProcessExceptionEvent, whose chosen Action decides through labels and gotos whether to retry,
 * skip, cancel or throw.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Net;
using System.Collections.Generic;
using System.Collections;
using System.Security.Cryptography;
using SharedLibrary.Tool;
using NUD = WinApiAccess;
using Microsoft.VisualBasic.FileIO;
using Microsoft.VisualBasic.CompilerServices;

namespace SharedLibrary.IO
{
	/// <summary>
	/// Equals, GetHashCode and == all rest on the Uri field alone. Clone goes through the copy
	/// constructor, so the clone starts with no open streams, HTTP responses, watcher or event
	/// handlers.
	/// </summary>
	public class UriInfo : SharedLibrary.Tool.IDisposable, System.IDisposable, ICloneable
	{
		/// <summary>
		/// File covers 'file' URIs and FileSystemInfo input, and Http covers both 'http' and
		/// 'https'. Any other scheme becomes Unknown, for which most members throw
		/// NotSupportedException.
		/// </summary>
		public enum Scheme
		{
			File = 0,
			Http = 1,
			Unknown = 2
		}

		/// <summary>
		/// Stage reported in ProcessEventArgs.CurrentStat: Start when an item begins, InProgress
		/// while it is being written, then Ended, Skipped or Canceled. Interrupted is reported when
		/// an exception escapes CopyMoveTo, CopyMoveFrom or ComputeHashs.
		/// </summary>
		public enum ProcessStat
		{
			Start = 0,
			InProgress = 1,
			Ended = 2,
			Skipped = 3,
			Canceled = 4,
			Interrupted = 5
		}

		/// <summary>
		/// Written by an OnProcessEvent handler into SkipCancel to skip the current item or cancel
		/// the rest of the run. CopyMove resets it to Continue at the start of each item, so a skip
		/// does not carry over to the next one.
		/// </summary>
		public enum ProcessAction
		{
			Continue = 0,
			Skip = 1,
			Cancel = 2
		}

		/// <summary>
		/// The numeric values match the same-named members of ProcessExceptionOption, so an option
		/// can be cast straight into the default Action of a ProcessExceptionEventArgs.
		/// ThrowException fails on the first problem, SkipAll and OverwriteAll decide without
		/// asking, and SendEvent leaves the choice to OnProcessExceptionEvent.
		/// </summary>
		public enum ProcessOption
		{
			ThrowException = 0,
			SkipAll = 3,
			OverwriteAll = 5,
			SendEvent = 6
		}

		/// <summary>
		/// The values match ProcessStat, so the final stage of a run maps one to one onto the
		/// returned result.
		/// </summary>
		public enum ProcessResult
		{
			Ended = 2,
			Skipped = 3,
			Canceled = 4
		}

		/// <summary>
		/// The action an OnProcessExceptionEvent handler writes back. SkipAll and OverwriteAll also
		/// rewrite the caller's ref dirOption or fileOption, so later items follow them without
		/// another event. Overwrite and SendEvent generally retry the step that failed.
		/// </summary>
		public enum ProcessExceptionOption
		{
			ThrowException = 0,
			Cancel = 1,
			Skip = 2,
			SkipAll = 3,
			Overwrite = 4,
			OverwriteAll = 5,
			SendEvent = 6
		}

		/// <summary>
		/// Wraps a failure of a single Delete or Recycle in DeleteRecycle, or of removing a moved
		/// source in CopyMove, together with the item and the count reached so far.
		/// </summary>
		public class DeleteException : Exception
		{
			public UriInfo CurrentTarget { get; private set; }
			public long CurrentCount { get; private set; }
			public DeleteException(UriInfo target, long count) : base()
			{
				CurrentTarget = target;
				CurrentCount = count;
			}
			public DeleteException(UriInfo target, long count, string message) : base(message)
			{
				CurrentTarget = target;
				CurrentCount = count;
			}
			public DeleteException(UriInfo target, long count, string message, Exception innerException) : base(message, innerException)
			{
				CurrentTarget = target;
				CurrentCount = count;
			}
		}

		/// <summary>
		/// Wraps any exception thrown by an OnProcessEvent or OnProcessExceptionEvent handler. The
		/// outer catch blocks of CopyMoveTo, CopyMoveFrom and ComputeHashs test for this type so
		/// that a failing handler is not called again with an Interrupted event.
		/// </summary>
		public class OnProcessEventException : Exception
		{
			public OnProcessEventException(string message, Exception innerException) : base(message, innerException)
			{ }
		}

		/// <summary>
		/// One instance is created per operation and passed by ref through every nested CopyMove
		/// call, so its counters add up across the whole tree. A handler may change DelayNextEvent,
		/// BufferSize and SkipCancel, and the operation reads them back after each event.
		/// </summary>
		public class ProcessEventArgs : EventArgs
		{
			/// <summary>
			/// Starts from the static default at construction; every operation then overwrites it
			/// in its object initializer with the instance's BufferSize.
			/// </summary>
			private int _bufferSize = UriInfo.DefaultBufferSize;

			/// <summary>
			/// In copy and move runs it starts at -1 and CopyMove increments it before each item,
			/// so the first item is 0. In DeleteRecycle it starts at 0 and counts the items that
			/// are gone.
			/// </summary>
			public long CurrentCount { get; internal set; }
			/// <summary>
			/// Bytes read from the current file. Each new item resets it to 0, and the skip and
			/// cancel helpers use it to roll TotalReadByte back.
			/// </summary>
			public long CurrentReadPosition { get; internal set; }
			public UriInfo CurrentSource { get; internal set; }
			public UriInfo CurrentTarget { get; internal set; }
			public ProcessStat CurrentStat { get; internal set; }
			/// <summary>
			/// Bytes read over the whole run. When a file is abandoned midway, its
			/// CurrentReadPosition is subtracted again: with 10000 in total and 4096 read from the
			/// current file, a skip leaves 5904.
			/// </summary>
			public long TotalReadByte { get; internal set; }
			/// <summary>
			/// Bytes read since the last progress event; it is set back to 0 right after each
			/// throttled event.
			/// </summary>
			public long LastLengthRead { get; internal set; }
			public DateTime ProcessStartDateTimeUtc { get; internal set; }
			/// <summary>
			/// Time of the last event raised. The next throttled progress event fires once UtcNow
			/// is at least this value plus DelayNextEvent.
			/// </summary>
			public DateTime DateTimeUtcNow { get; internal set; }
			/// <summary>
			/// Built from DelayToEvent with TimeSpan(long), which counts 100-nanosecond ticks. The
			/// default of -10000000 is therefore minus one second, so the threshold lies before the
			/// last event and every chunk read passes the test.
			/// </summary>
			public TimeSpan DelayNextEvent { get; set; }
			/// <summary>
			/// A handler can ask for a new size here. After the event the operation compares it
			/// with the live buffer length and reallocates through CopyMoveToBufferResize or
			/// SelfOperationToBufferResize, or puts the old size back when the run is being
			/// canceled.
			/// </summary>
			public int BufferSize
			{
				get
				{
					return _bufferSize;
				}
				set
				{
					// Zero and negative sizes are refused here, so a handler that sets one fails
					// inside its own call and the error surfaces wrapped as
					// OnProcessEventException.
					if (value <= 0) throw new ArgumentException();
					_bufferSize = value;
				}
			}
			/// <summary>
			/// Read after each event: Skip and Cancel make the operation stop the current item or
			/// the whole run once it regains control.
			/// </summary>
			public ProcessAction SkipCancel { get; set; }
		}

		/// <summary>
		/// Action starts as the caller's current ProcessOption cast to ProcessExceptionOption, and
		/// the handler overwrites it to choose how the failed step goes on.
		/// </summary>
		public class ProcessExceptionEventArgs : EventArgs
		{
			/// <summary>
			/// Stays 0 with the two-argument constructor; only the buffer-resize paths pass a size,
			/// namely the one that could not be allocated.
			/// </summary>
			private int _bufferSize;

			public ProcessExceptionEventArgs(Exception exception, ProcessExceptionOption action)
			{
				Exception = exception;
				Action = action;
			}
			public ProcessExceptionEventArgs(Exception exception, ProcessExceptionOption action, int bufferSize)
			{
				Exception = exception;
				Action = action;
				BufferSize = bufferSize;
			}

			public Exception Exception { get; private set; }
			public ProcessExceptionOption Action { get; set; }
			public int BufferSize
			{
				get
				{
					return _bufferSize;
				}
				set
				{
					// Same positive-size rule as ProcessEventArgs.BufferSize.
					if (value <= 0) throw new ArgumentException();
					_bufferSize = value;
				}
			}
		}

		/// <summary>
		/// Base of every copy and move failure type. It records the source, the target and
		/// CurrentCount at the moment of failure so a handler can tell which item failed.
		/// </summary>
		public class CopyException : Exception
		{
			public CopyException(UriInfo source, UriInfo target, long count, string message, Exception innerException) : base(message, innerException)
			{
				CurrentSource = source;
				CurrentTarget = target;
				CurrentCount = count;
			}
			public UriInfo CurrentSource { get; private set; }
			public UriInfo CurrentTarget { get; private set; }
			public long CurrentCount { get; private set; }
		}

		/// <summary>
		/// Raised when the target lies inside the source or is the source itself, before any data
		/// is read.
		/// </summary>
		public class PathConflictException : CopyException
		{
			public PathConflictException(UriInfo source, UriInfo target, long count, string message, Exception innerException) : base(source, target, count, message, innerException)
			{ }
		}

		/// <summary>
		/// OriginalBufferSize is the length of the buffer still in use. The resize helpers copy it
		/// back into ProcessEventArgs.BufferSize unless the handler asks to retry.
		/// </summary>
		public class BufferResizeException : CopyException
		{
			public BufferResizeException(UriInfo source, UriInfo target, long count, int originalBufferSize, string message, Exception innerException) : base(source, target, count, message, innerException)
			{
				OriginalBufferSize = originalBufferSize;
			}
			public int OriginalBufferSize { get; private set; }
		}

		/// <summary>
		/// Wraps a failure while checking whether the target exists or while refreshing it before a
		/// retry.
		/// </summary>
		public class TargetAccessException : CopyException
		{
			public TargetAccessException(UriInfo source, UriInfo target, long count, string message, Exception innerException) : base(source, target, count, message, innerException)
			{ }
		}

		/// <summary>
		/// Thrown by CopyMoveTargetExist and by a failed native move onto an existing item.
		/// CopyMove's outer catch rethrows it without deleting the target, so an existing file is
		/// left in place.
		/// </summary>
		public class TargetAlreadyExistsException : CopyException
		{
			public TargetAlreadyExistsException(UriInfo source, UriInfo target, long count, string message, Exception innerException) : base(source, target, count, message, innerException)
			{ }
		}

		/// <summary>
		/// Wraps a failure to create the target directory.
		/// </summary>
		public class TargetCreateException : CopyException
		{
			public TargetCreateException(UriInfo source, UriInfo target, long count, string message, Exception innerException) : base(source, target, count, message, innerException)
			{ }
		}

		/// <summary>
		/// Wraps a failure to open the source for reading, whether a local file or an HTTP
		/// response.
		/// </summary>
		public class SourceFileOpenReadException : CopyException
		{
			public SourceFileOpenReadException(UriInfo source, UriInfo target, long count, string message, Exception innerException) : base(source, target, count, message, innerException)
			{ }
		}

		/// <summary>
		/// Wraps a failure to create or open the target file for writing.
		/// </summary>
		public class TargetOpenWriteException : CopyException
		{
			public TargetOpenWriteException(UriInfo source, UriInfo target, long count, string message, Exception innerException) : base(source, target, count, message, innerException)
			{ }
		}

		/// <summary>
		/// Wraps a failure while reading a chunk from the source stream.
		/// </summary>
		public class SourceReadStreamException : CopyException
		{
			public SourceReadStreamException(UriInfo source, UriInfo target, long count, string message, Exception innerException) : base(source, target, count, message, innerException)
			{ }
		}

		/// <summary>
		/// Wraps a failure while writing a chunk to the target stream.
		/// </summary>
		public class TargetWriteStreamException : CopyException
		{
			public TargetWriteStreamException(UriInfo source, UriInfo target, long count, string message, Exception innerException) : base(source, target, count, message, innerException)
			{ }
		}

		public class MoveException : CopyException
		{
			public MoveException(UriInfo source, UriInfo target, long count, string message, Exception innerException) : base(source, target, count, message, innerException)
			{ }
		}

		/// <summary>
		/// The first '?' or '#' marks where the path part of a URI string ends. The constructors
		/// and SetAsDirectory and SetAsFile look at the character just before it to tell a
		/// directory from a file.
		/// </summary>
		private static readonly char[] _charToQuery = new char[] { '?', '#' };

		/// <summary>
		/// Streams handed out by Create, OpenRead and OpenWrite. For Http it stays index-aligned
		/// with _httpWebRequests and _httpWebResponses, because OpenRead adds to all three
		/// together, and Close and GetHttpWebRequest find the matching entries by position.
		/// </summary>
		private List<Stream> _streams;
		private DirectoryInfo _dir;
		private FileInfo _file;

		/// <summary>
		/// Template for every HTTP fetch. Each fetch sends a new request built from it by
		/// CopyHttpWebRequest, so the template itself is never sent.
		/// </summary>
		private HttpWebRequest _httpWebRequestOriginal;
		private List<HttpWebRequest> _httpWebRequests;
		private List<HttpWebResponse> _httpWebResponses;

		public readonly Uri Uri;
		/// <summary>
		/// HTTP metadata cache. Null means not fetched yet; HttpGetResponseInfo fills the fields,
		/// and Refresh or a 404 answer clears them.
		/// </summary>
		private DateTime? _lastWriteTime;
		private DateTime? _lastWriteTimeUtc;
		private bool? _exists;
		private long? _length;

		/// <summary>
		/// Ticks between throttled progress events, copied into each operation's DelayNextEvent.
		/// The relative constructors and Combine pass it on from the base instance.
		/// </summary>
		public long DelayToEvent;
		public static long DefaultDelayToEvent = -10000000L;

		/// <summary>
		/// Size of the copy and hash buffer for this instance, copied into ProcessEventArgs when an
		/// operation starts.
		/// </summary>
		private int _bufferSize = 4096;
		private static int _defaultBufferSize = 4096;

		/// <summary>
		/// HTTP subdirectories found by the last listing. A recursive listing takes them over to
		/// descend into them, while Refresh and Dispose dispose them.
		/// </summary>
		private List<UriInfo> _enumerateUriInfosHttpCache;

		#region FileSystemWatcher
		/// <summary>
		/// Created lazily when the first handler subscribes to any Watcher event, and disposed
		/// again when the last handler of all five events is removed.
		/// </summary>
		private FileSystemWatcher _watcher;
		/// <summary>
		/// One list per watcher event. The watcher event gets an internal forwarder only while its
		/// list is non-empty, and the forwarder calls each listed handler with this UriInfo as
		/// sender.
		/// </summary>
		private readonly List<FileSystemEventHandler> _lWatcherChanged = new List<FileSystemEventHandler>();
		private readonly List<FileSystemEventHandler> _lWatcherCreated = new List<FileSystemEventHandler>();
		private readonly List<FileSystemEventHandler> _lWatcherDeleted = new List<FileSystemEventHandler>();
		private readonly List<ErrorEventHandler> _lWatcherError = new List<ErrorEventHandler>();
		private readonly List<RenamedEventHandler> _lWatcherRenamed = new List<RenamedEventHandler>();
		/// <summary>
		/// These settings are kept even while no watcher exists, so a watcher created later starts
		/// with them; the setters also push changes to a live watcher.
		/// </summary>
		private bool _watcherEnableRaisingEvents = false;
		private string _watcherFilter = string.Empty;
		private bool _watcherIncludeSubdirectories = false;
		private int _watcherInternalBufferSize = 8192;
		private NotifyFilters _watcherNotifyFilter = NotifyFilters.FileName | NotifyFilters.DirectoryName | NotifyFilters.LastWrite; 
		#endregion

		#region Constructor/Destructor
		/// <summary>
		/// A trailing separator marks a directory even when a FileInfo is passed. Directories go
		/// through SetAsDirectory, so their FullName ends in a separator, which CopyMove relies on
		/// when it cuts off the last character for native calls.
		/// </summary>
		public UriInfo(FileSystemInfo fsi)
		{
			if (fsi == null) throw new ArgumentNullException();
			char cLast = fsi.FullName[fsi.FullName.Length - 1];
			if ((fsi is DirectoryInfo) || GetDirectorySeparatorChar(Scheme.File).Contains(cLast))
			{
				IsDirectory = true;
				_dir = SetAsDirectory(new DirectoryInfo(fsi.FullName));
				fsi = _dir;
			}
			else if (fsi is FileInfo)
			{
				// A FileInfo with an empty Name is refused.
				if (string.IsNullOrEmpty(fsi.Name)) throw new ArgumentException();
				IsDirectory = false;
				_file = new FileInfo(fsi.FullName);
			}
			else throw new ArgumentException();

			// The Uri is built from the possibly normalized path, so a directory's Uri also ends
			// in a separator.
			Uri = new Uri(fsi.FullName);
			SchemeType = Scheme.File;
			DelayToEvent = DefaultDelayToEvent;
			BufferSize = DefaultBufferSize;

			_streams = new List<Stream>();

			_watcher = null;
		}

		/// <summary>
		/// Only HttpWebRequest is accepted. The stored template is a new request that
		/// CopyHttpWebRequest builds from the caller's settings, not the caller's object.
		/// </summary>
		public UriInfo(WebRequest webRequest)
		{
			if (webRequest == null) throw new ArgumentNullException();
			if (!(webRequest is HttpWebRequest)) throw new ArgumentException("WebRequest type not supported");

			Uri = webRequest.RequestUri;
			if (!Uri.IsAbsoluteUri) throw new ArgumentException("baseUri is not an absolute Uri instance");
			int sq = Uri.AbsoluteUri.IndexOfAny(_charToQuery);

			// With sq at 0 the index below would be -1, so that case is refused.
			if (sq == 0) throw new ArgumentException();
			if (sq < 0) sq = Uri.AbsoluteUri.Length;
			char cLast = Uri.AbsoluteUri[sq - 1];

			IsDirectory = GetDirectorySeparatorChar(Scheme.Http).Contains(cLast);
			SchemeType = Scheme.Http;
			DelayToEvent = DefaultDelayToEvent;
			BufferSize = DefaultBufferSize;

			_streams = new List<Stream>();

			_httpWebRequestOriginal = CopyHttpWebRequest(webRequest as HttpWebRequest);
			_httpWebRequests = new List<HttpWebRequest>();
			_httpWebResponses = new List<HttpWebResponse>();

			_watcher = null;
		}

		/// <summary>
		/// The scheme string picks the backing object. 'file' gets a FileInfo or DirectoryInfo from
		/// LocalPath, and 'http' or 'https' gets a template request using the default proxy. Any
		/// other scheme gets none and yields an Unknown instance that only the string-based members
		/// such as Name, Extension, FullName and Parent can serve.
		/// </summary>
		public UriInfo(Uri baseUri)
		{
			if (baseUri == null) throw new ArgumentNullException();
			if (!baseUri.IsAbsoluteUri) throw new ArgumentException("baseUri is not an absolute Uri instance");
			int sq = baseUri.AbsoluteUri.IndexOfAny(_charToQuery);

			if (sq == 0) throw new ArgumentException();
			if (sq < 0) sq = baseUri.AbsoluteUri.Length;
			char cLast = baseUri.AbsoluteUri[sq - 1];

			switch (baseUri.Scheme)
			{
				case "file":
					SchemeType = Scheme.File;
					IsDirectory = GetDirectorySeparatorChar(SchemeType).Contains(cLast);
					// No SetAsDirectory call is needed here, because IsDirectory was derived from
					// the trailing separator that LocalPath keeps.
					if (IsDirectory) _dir = new DirectoryInfo(baseUri.LocalPath);
					else _file = new FileInfo(baseUri.LocalPath);
					break;
				case "http":
				case "https":
					SchemeType = Scheme.Http;
					IsDirectory = GetDirectorySeparatorChar(SchemeType).Contains(cLast);
					_httpWebRequestOriginal = WebRequest.Create(baseUri) as HttpWebRequest;
					_httpWebRequestOriginal.Proxy = WebRequest.DefaultWebProxy;
					_httpWebRequests = new List<HttpWebRequest>();
					_httpWebResponses = new List<HttpWebResponse>();
					break;
				default:
					SchemeType = Scheme.Unknown;
					IsDirectory = GetDirectorySeparatorChar(SchemeType).Contains(cLast);
					break;
			}
			Uri = baseUri;
			DelayToEvent = DefaultDelayToEvent;
			BufferSize = DefaultBufferSize;

			_streams = new List<Stream>();

			_watcher = null;
		}
        /// <summary>
        /// File instances get new FileInfo or DirectoryInfo objects for the same path. Http
        /// instances get a new template request plus a copy of the cached metadata. Open streams,
        /// responses, the watcher and event handlers are not carried over, and an Unknown source
        /// throws ApplicationException.
        /// </summary>
        public UriInfo(UriInfo uriInfo)
		{
			if (uriInfo == null) throw new ArgumentNullException();
			switch (uriInfo.SchemeType)
			{
				case Scheme.File:
					if (uriInfo._dir != null) _dir = new DirectoryInfo(uriInfo._dir.FullName);
					if (uriInfo._file != null) _file = new FileInfo(uriInfo._file.FullName);
					break;
				case Scheme.Http:
					_httpWebRequestOriginal = CopyHttpWebRequest(uriInfo._httpWebRequestOriginal);
					_httpWebRequests = new List<HttpWebRequest>();
					_httpWebResponses = new List<HttpWebResponse>();
					_lastWriteTime = uriInfo._lastWriteTime;
					_lastWriteTimeUtc = uriInfo._lastWriteTimeUtc;
					_exists = uriInfo._exists;
					_length = uriInfo._length;
					break;
				default:
					throw new ApplicationException();
			}
			IsDirectory = uriInfo.IsDirectory;
			SchemeType = uriInfo.SchemeType;
			Uri = uriInfo.Uri;
			DelayToEvent = uriInfo.DelayToEvent;
			BufferSize = uriInfo.BufferSize;

			_streams = new List<Stream>();

			_watcher = null;
		}

		/// <summary>
		/// The Uri constructor with UriKind.Absolute throws UriFormatException for relative or
		/// malformed text.
		/// </summary>
		public UriInfo(string baseUri) : this(new Uri(baseUri, UriKind.Absolute))
		{ }

		public UriInfo(UriInfo baseUri, string relativeUri) : this(new Uri(baseUri.Uri, relativeUri))
		{
			DelayToEvent = baseUri.DelayToEvent;
			BufferSize = baseUri.BufferSize;
		}

		/// <summary>
		/// Same resolution and inheritance as the string overload, with a Uri as the relative part.
		/// </summary>
		public UriInfo(UriInfo baseUri, Uri relativeUri) : this(new Uri(baseUri.Uri, relativeUri))
		{
			DelayToEvent = baseUri.DelayToEvent;
			BufferSize = baseUri.BufferSize;
		}

		/// <summary>
		/// Like the constructor with a relative URI, but resolved against the absolute URI of
		/// baseUri: Mono reads a relative URI against a base made from a local path as a path and
		/// escapes its escapes again.
		/// </summary>
		private static UriInfo Combine(UriInfo baseUri, string relativeUri)
		{
			// The object initializer runs after the constructor, so the new instance takes the
			// base's DelayToEvent and BufferSize in place of the defaults.
			return new UriInfo(new Uri(new Uri(baseUri.Uri.AbsoluteUri), relativeUri))
			{
				DelayToEvent = baseUri.DelayToEvent,
				BufferSize = baseUri.BufferSize
			};
		}

		/// <summary>
		/// Runs only the shared half of Dispose: watcher forwarders, tracked streams and responses,
		/// and handlers are released. The cached children and the watcher object are not disposed,
		/// and OnDisposed is not raised.
		/// </summary>
		~UriInfo()
		{
			Dispose(false);
		}
		#endregion

		#region IDisposable Members
		/// <summary>
		/// Set only by an explicit Dispose. Most operations check it and throw
		/// ObjectDisposedException; many getters do not.
		/// </summary>
		public bool IsDisposed { get; private set; }
		public event PropertyChangedEventHandler OnDisposed;

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// The steps before the disposing test run on both paths and on repeat calls; repeats do
		/// nothing because the lists are emptied and the fields nulled at the end. IsDisposed and
		/// OnDisposed are set and raised once, on the first explicit Dispose.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			// A forwarder is detached only for the events whose handler list is non-empty, since
			// only those had one attached.
			if (_lWatcherChanged.Count != 0)
			{
				_watcher.Changed -= new FileSystemEventHandler(OnWatcherChange);
				_lWatcherChanged.Clear();
			}
			if (_lWatcherCreated.Count != 0)
			{
				_watcher.Created -= new FileSystemEventHandler(OnWatcherCreated);
				_lWatcherCreated.Clear();
			}
			if (_lWatcherDeleted.Count != 0)
			{
				_watcher.Deleted -= new FileSystemEventHandler(OnWatcherDeleted);
				_lWatcherDeleted.Clear();
			}
			if (_lWatcherError.Count != 0)
			{
				_watcher.Error -= new ErrorEventHandler(OnWatcherError);
				_lWatcherError.Clear();
			}
			if (_lWatcherRenamed.Count != 0)
			{
				_watcher.Renamed -= new RenamedEventHandler(OnWatcherRenamed);
				_lWatcherRenamed.Clear();
			}

			if (_watcher != null)
			{
				_watcher.EnableRaisingEvents = false;
			}

			if (_streams != null)
			{
				// Closing the tracked streams here invalidates any stream a caller still holds
				// from OpenRead, OpenWrite or Create.
				foreach (Stream s in _streams)
				{
					s.Close();
				}
				_streams.Clear();
			}
			if (_httpWebRequests != null)
			{
				_httpWebRequests.Clear();
			}
			if (_httpWebResponses != null)
			{
				foreach (HttpWebResponse hwr in _httpWebResponses)
				{
					hwr.Close();
				}
				_httpWebResponses.Clear();
			}
			// Dropping the process events means a disposed instance raises no further progress or
			// error events.
			OnProcessExceptionEvent = null;
			OnProcessEvent = null;

			if (disposing)
			{
				if (!IsDisposed)
				{
					// Cached HTTP subdirectory instances belong to this instance and are disposed
					// with it.
					if (_enumerateUriInfosHttpCache != null)
					{
						foreach (UriInfo ui in _enumerateUriInfosHttpCache)
						{
							ui.Dispose();
						}
						_enumerateUriInfosHttpCache.Clear();
					}
					if (_watcher != null) _watcher.Dispose();

					IsDisposed = true;
					// OnDisposed fires after IsDisposed is set, so its handlers already see the
					// instance as disposed.
					if (OnDisposed != null) OnDisposed(this, new PropertyChangedEventArgs(false));
				}
			}
			OnDisposed = null;

			_streams = null;
			_httpWebRequestOriginal = null;
			_httpWebRequests = null;
			_httpWebResponses = null;

			_enumerateUriInfosHttpCache = null;
			_watcher = null;
		}
		#endregion

		#region UriInfo Property
		public Scheme SchemeType { get; private set; }
		/// <summary>
		/// CopyMove asks these Is...Supported flags on both ends before copying each timestamp.
		/// </summary>
		public bool IsCreationTimeSupported
		{
			get
			{
				switch (SchemeType)
				{
					case Scheme.File:
						return true;
					default:
						return false;
				}
			}
		}
		/// <summary>
		/// The message names the member and the scheme that cannot serve it.
		/// </summary>
		private NotSupportedException CreateNotSupportedException(string methode)
		{
			return new NotSupportedException(string.Format("UriInfo.{0} can't process scheme '{1}'", methode, SchemeType));
		}
		/// <summary>
		/// The getters here do not check IsDisposed; only the setters do.
		/// </summary>
		public FileAttributes Attributes
		{
			get
			{
				switch (SchemeType)
				{
					case Scheme.File:
						if (IsDirectory) return _dir.Attributes;
						return _file.Attributes;
					default:
						throw CreateNotSupportedException("Attributes");
				}
			}
			set
			{
				if (IsDisposed) throw new ObjectDisposedException(GetType().Name);
				switch (SchemeType)
				{
					case Scheme.File:
						if (IsDirectory) _dir.Attributes = value;
						else _file.Attributes = value;
						break;
					default:
						throw CreateNotSupportedException("Attributes");
				}
			}
		}
		public DateTime CreationTime
		{
			get
			{
				switch (SchemeType)
				{
					case Scheme.File:
						if (IsDirectory) return _dir.CreationTime;
						return _file.CreationTime;
					default:
						throw CreateNotSupportedException("CreationTime");
				}
			}
			set
			{
				if (IsDisposed) throw new ObjectDisposedException(GetType().Name);
				switch (SchemeType)
				{
					case Scheme.File:
						if (IsDirectory) _dir.CreationTime = value;
						else _file.CreationTime = value;
						break;
					default:
						throw CreateNotSupportedException("CreationTime");
				}
			}
		}
		public DateTime CreationTimeUtc
		{
			get
			{
				switch (SchemeType)
				{
					case Scheme.File:
						if (IsDirectory) return _dir.CreationTimeUtc;
						return _file.CreationTimeUtc;
					default:
						throw CreateNotSupportedException("CreationTimeUtc");
				}
			}
			set
			{
				if (IsDisposed) throw new ObjectDisposedException(GetType().Name);
				switch (SchemeType)
				{
					case Scheme.File:
						if (IsDirectory) _dir.CreationTimeUtc = value;
						else _file.CreationTimeUtc = value;
						break;
					default:
						throw CreateNotSupportedException("CreationTimeUtc");
				}
			}
		}
		public bool IsLastAccessTimeSupported
		{
			get
			{
				switch (SchemeType)
				{
					case Scheme.File:
						return true;
					default:
						return false;
				}
			}
		}
		public DateTime LastAccessTime
		{
			get
			{
				switch (SchemeType)
				{
					case Scheme.File:
						if (IsDirectory) return _dir.LastAccessTime;
						return _file.LastAccessTime;
					default:
						throw CreateNotSupportedException("LastAccessTime");
				}
			}
			set
			{
				if (IsDisposed) throw new ObjectDisposedException(GetType().Name);
				switch (SchemeType)
				{
					case Scheme.File:
						if (IsDirectory) _dir.LastAccessTime = value;
						else _file.LastAccessTime = value;
						break;
					default:
						throw CreateNotSupportedException("LastAccessTime");
				}
			}
		}
		public DateTime LastAccessTimeUtc
		{
			get
			{
				switch (SchemeType)
				{
					case Scheme.File:
						if (IsDirectory) return _dir.LastAccessTimeUtc;
						return _file.LastAccessTimeUtc;
					default:
						throw CreateNotSupportedException("LastAccessTimeUtc");
				}
			}
			set
			{
				if (IsDisposed) throw new ObjectDisposedException(GetType().Name);
				switch (SchemeType)
				{
					case Scheme.File:
						if (IsDirectory) _dir.LastAccessTimeUtc = value;
						else _file.LastAccessTimeUtc = value;
						break;
					default:
						throw CreateNotSupportedException("LastAccessTimeUtc");
				}
			}
		}
		/// <summary>
		/// Returns true for every scheme, but the getter serves only File and Http and the setter
		/// only File. CopyMove therefore still wraps the copy of this timestamp in try/catch.
		/// </summary>
		public bool IsLastWriteTimeSupported => true;
		public DateTime LastWriteTime
		{
			get
			{
				switch (SchemeType)
				{
					case Scheme.File:
						if (IsDirectory) return _dir.LastWriteTime;
						return _file.LastWriteTime;
					case Scheme.Http:
						// The first read for Http sends a request through HttpGetResponseInfo and
						// caches the answer. A 404 caches _exists as false, and this getter then
						// throws FileNotFoundException or DirectoryNotFoundException instead of
						// returning a value.
						if (!_exists.HasValue) HttpGetResponseInfo();
						if (!_exists.Value)
						{
							if (IsDirectory) throw new DirectoryNotFoundException(FullName);
							throw new FileNotFoundException(FullName);
						}
						// For an HTTP directory this is the default DateTime that
						// HttpGetResponseInfo stores, not a server value.
						return _lastWriteTime.Value;
					default:
						throw CreateNotSupportedException("LastWriteTime");
				}
			}
			set
			{
				if (IsDisposed) throw new ObjectDisposedException(GetType().Name);
				switch (SchemeType)
				{
					case Scheme.File:
						if (IsDirectory) _dir.LastWriteTime = value;
						else _file.LastWriteTime = value;
						_lastWriteTime = value;
						break;
					default:
						throw CreateNotSupportedException("LastWriteTime");
				}
			}
		}
		public DateTime LastWriteTimeUtc
		{
			get
			{
				switch (SchemeType)
				{
					case Scheme.File:
						if (IsDirectory) return _dir.LastWriteTimeUtc;
						return _file.LastWriteTimeUtc;
					case Scheme.Http:
						if (!_exists.HasValue) HttpGetResponseInfo();
						if (!_exists.Value)
						{
							if (IsDirectory) throw new DirectoryNotFoundException(FullName);
							throw new FileNotFoundException(FullName);
						}
						return _lastWriteTimeUtc.Value;
					default:
						throw CreateNotSupportedException("LastWriteTimeUtc");
				}
			}
			set
			{
				if (IsDisposed) throw new ObjectDisposedException(GetType().Name);
				switch (SchemeType)
				{
					case Scheme.File:
						if (IsDirectory) _dir.LastWriteTimeUtc = value;
						else _file.LastWriteTimeUtc = value;
						_lastWriteTimeUtc = value;
						break;
					default:
						throw CreateNotSupportedException("LastWriteTimeUtc");
				}
			}
		}
		/// <summary>
		/// FileInfo and DirectoryInfo cache their state, so a change on disk shows here only after
		/// Refresh. Http caches too, until Refresh or a 404 resets it.
		/// </summary>
		public bool Exists
		{
			get
			{
				switch (SchemeType)
				{
					case Scheme.File:
						if (IsDirectory) return _dir.Exists;
						return _file.Exists;
					case Scheme.Http:
						if (!_exists.HasValue) HttpGetResponseInfo();
						return _exists.Value;
					default:
						throw CreateNotSupportedException("Exists");
				}
			}
		}
		/// <summary>
		/// For non-File schemes the last segment is unescaped and the text from its last '.' is
		/// returned: 'archive.tar.gz' gives '.gz', and a name without a dot gives an empty string.
		/// Directories give an empty string.
		/// </summary>
		public string Extension
		{
			get
			{
				switch (SchemeType)
				{
					case Scheme.File:
						if (IsDirectory) return _dir.Extension;
						return _file.Extension;
					default:
						if (IsDirectory) return string.Empty;
						string name = Uri.UnescapeDataString(Uri.Segments[Uri.Segments.Length - 1]);
						int ie = name.LastIndexOf('.');
						if (ie < 0) return string.Empty;
						return name.Substring(ie);
				}
			}
		}
		/// <summary>
		/// For non-File schemes this is the whole absolute URI unescaped, so %20 shows as a space
		/// and any query stays in the text.
		/// </summary>
		public string FullName
		{
			get
			{
				switch (SchemeType)
				{
					case Scheme.File:
						if (IsDirectory) return _dir.FullName;
						return _file.FullName;
					default:
						return Uri.UnescapeDataString(Uri.AbsoluteUri);
				}
			}
		}
		public string Name
		{
			get
			{
				switch (SchemeType)
				{
					case Scheme.File:
						if (IsDirectory) return _dir.Name;
						return _file.Name;
					default:
						string name = Uri.UnescapeDataString(Uri.Segments[Uri.Segments.Length - 1]);
						if (IsDirectory) return name.Substring(0, name.Length - 1);
						return name;
				}
			}
		}
		public bool IsDirectory { get; private set; }
		public bool IsFile => !IsDirectory;
		/// <summary>
		/// Directories report 0 for both schemes. The HTTP value is the response ContentLength,
		/// which HttpWebResponse gives as -1 when the server sends no length.
		/// </summary>
		public long Length
		{
			get
			{
				switch (SchemeType)
				{
					case Scheme.File:
						if (IsDirectory) return 0;
						return _file.Length;
					case Scheme.Http:
						if (!_exists.HasValue) HttpGetResponseInfo();
						if (!_exists.Value)
						{
							if (IsDirectory) throw new DirectoryNotFoundException(FullName);
							throw new FileNotFoundException(FullName);
						}
						if (IsDirectory) return 0;
						return _length.Value;
					default:
						throw CreateNotSupportedException("Length");
				}
			}
		}
		/// <summary>
		/// For a File directory this adds each direct child's FullName length plus 2. Children
		/// 'C:\d\a.txt' (10 characters) and 'C:\d\b\' (7) give 12 + 9 = 21, which is the character
		/// count of Load's listing when the newline is two characters. An HTTP directory reports
		/// the listing page's length, not 0.
		/// </summary>
		public long Length2
		{
			get
			{
				switch (SchemeType)
				{
					case Scheme.File:
						if (IsDirectory)
						{
							return EnumerateUriInfos().Aggregate(0L, ((counterLength, ui) => counterLength + ui.FullName.Length + 2L));
						}
						else
						{
							return _file.Length;
						}
					case Scheme.Http:
						if (!_exists.HasValue) HttpGetResponseInfo();
						if (!_exists.Value)
						{
							if (IsDirectory) throw new DirectoryNotFoundException(FullName);
							throw new FileNotFoundException(FullName);
						}
						return _length.Value;
					default:
						throw CreateNotSupportedException("Length2");
				}
			}
		}
		/// <summary>
		/// On the File side, DirectoryInfo.Parent has no trailing separator, and the FileSystemInfo
		/// constructor adds it back. Other schemes cut the URI string at the separator before the
		/// last segment.
		/// </summary>
		public UriInfo Parent
		{
			get
			{
				if (IsDisposed) throw new ObjectDisposedException(GetType().Name);
				switch (SchemeType)
				{
					case Scheme.File:
						if (IsDirectory)
						{
							if (_dir.Parent == null) return null;
							return new UriInfo(_dir.Parent);
						}
						else return new UriInfo(_file.Directory);
					default:
						if (Uri.Segments.Length <= 1) return null;
						int sq = Uri.AbsoluteUri.IndexOfAny(_charToQuery);
						if (sq < 0) sq = Uri.AbsoluteUri.Length;
						if (IsDirectory) sq--;
						if (sq <= 0) throw new InternalErrorException();
						int ei = Uri.AbsoluteUri.LastIndexOf('/', sq - 1);
						if (ei < 0) throw new InternalErrorException();
						return new UriInfo(Uri.AbsoluteUri.Substring(0, ei + 1));
				}
			}
		}
		public int BufferSize
		{
			get
			{
				if (IsDisposed) throw new ObjectDisposedException(GetType().Name);
				return _bufferSize;
			}
			set
			{
				if (IsDisposed) throw new ObjectDisposedException(GetType().Name);
				if (value <= 0) throw new ArgumentException();
				_bufferSize = value;
			}
		}
		/// <summary>
		/// Read by every constructor, so changing it affects only instances created afterwards.
		/// </summary>
		public static int DefaultBufferSize
		{
			get
			{
				return _defaultBufferSize;
			}
			set
			{
				if (value <= 0) throw new ArgumentException();
				_defaultBufferSize = value;
			}
		}

		/// <summary>
		/// File objects refresh from disk. Http drops the cached listing children and all metadata,
		/// so the next Exists, Length or LastWriteTime sends a new request.
		/// </summary>
		public void Refresh()
		{
			if (IsDisposed) throw new ObjectDisposedException(GetType().Name);
			switch (SchemeType)
			{
				case Scheme.File:
					if (IsDirectory) _dir.Refresh();
					else _file.Refresh();
					break;
				case Scheme.Http:
					if (_enumerateUriInfosHttpCache != null)
					{
						foreach (UriInfo ui in _enumerateUriInfosHttpCache)
						{
							ui.Dispose();
						}
						_enumerateUriInfosHttpCache.Clear();
						_enumerateUriInfosHttpCache = null;
					}
					_lastWriteTime = null;
					_lastWriteTimeUtc = null;
					_length = null;
					_exists = null;
					break;
				default:
					throw CreateNotSupportedException("Refresh");
			}
		}
		#endregion

		#region Override
		public override string ToString()
		{
			return Uri.UnescapeDataString(Uri.AbsoluteUri);
		}

		public object Clone()
		{
			return new UriInfo(this);
		}
		#endregion

		#region Operator
		/// <summary>
		/// Same as the relative constructor, so 'x' is resolved against the base's last segment
		/// unless the base ends in a separator.
		/// </summary>
		public static UriInfo operator +(UriInfo left, string rigth)
		{
			return new UriInfo(left, rigth);
		}

		public static UriInfo operator +(UriInfo left, Uri rigth)
		{
			return new UriInfo(left, rigth);
		}

		public static explicit operator UriInfo(FileSystemInfo value)
		{
			return new UriInfo(value);
		}

		public static explicit operator UriInfo (WebRequest value)
		{
			return new UriInfo(value);
		}

		public static explicit operator UriInfo(Uri value)
		{
			return new UriInfo(value);
		}

		public static explicit operator Uri(UriInfo value)
		{
			return value.Uri;
		}

		/// <summary>
		/// Compares the Uri values with Uri.Equals. Unlike IsEqual it neither compares SchemeType
		/// and segments one by one nor checks disposal.
		/// </summary>
		public bool Equals(UriInfo other)
		{
			if ((object)other == null) return false;
			if ((object)this == (object)other) return true;
			return object.Equals(other.Uri, Uri);
		}

		public override bool Equals(object obj)
		{
			if ((object)obj == null) return false;
			if ((object)this == obj) return true;
			// Requires the exact type, so an instance of a derived class is never equal to a
			// UriInfo here.
			if (obj.GetType() != typeof(UriInfo)) return false;
			return object.Equals(((UriInfo)obj).Uri, Uri);
		}

		public static bool operator ==(UriInfo left, UriInfo right)
		{
			if ((object)left == null)
			{
				return ((object)right == null);
			}
			if ((object)right == null) return false;
			// Uses Uri's own equality operator, so the result matches Equals.
			return left.Uri == right.Uri;
		}

		public static bool operator !=(UriInfo left, UriInfo right)
		{
			return !(left == right);
		}
		#endregion

		#region Compare
		/// <summary>
		/// Compares SchemeType, host and each path segment by ordinal, case-sensitive comparison.
		/// Query, fragment, port and the http versus https distinction are not part of the test.
		/// </summary>
		public bool IsEqual(UriInfo other)
		{
			if (other == null) throw new ArgumentNullException();
			if (IsDisposed || other.IsDisposed) throw new ObjectDisposedException(GetType().Name);

			if (SchemeType != other.SchemeType) return false;
			if (!Uri.Host.Equals(other.Uri.Host, StringComparison.Ordinal)) return false;

			if (Uri.Segments.Length != other.Uri.Segments.Length) return false;

			return !Uri.Segments.Where((t, i) => !t.Equals(other.Uri.Segments[i], StringComparison.Ordinal)).Any();
		}

		/// <summary>
		/// Strict form: equal segment counts after a prefix match mean the same path, which is
		/// excluded.
		/// </summary>
		public bool IsAncestor(UriInfo other)
		{
			if (!IsAncestorOrEqual(other)) return false;
			return !(Uri.Segments.Length == other.Uri.Segments.Length);
		}

		public bool IsDescendant(UriInfo other)
		{
			if (!IsDescendantOrEqual(other)) return false;
			return !(other.Uri.Segments.Length == Uri.Segments.Length);
		}

		public bool IsAncestorOrEqual(UriInfo other)
		{
			if (other == null) throw new ArgumentNullException();
			if (IsDisposed || other.IsDisposed) throw new ObjectDisposedException(GetType().Name);

			if (SchemeType != other.SchemeType) return false;
			if (!Uri.Host.Equals(other.Uri.Host, StringComparison.Ordinal)) return false;

			if (Uri.Segments.Length > other.Uri.Segments.Length) return false;

			// Safe to index other's segments here, because the length check above ensures other
			// has at least as many.
			return !Uri.Segments.Where((t, i) => !t.Equals(other.Uri.Segments[i], StringComparison.Ordinal)).Any();
		}

		public bool IsDescendantOrEqual(UriInfo other)
		{
			if (other == null) throw new ArgumentNullException();
			if (IsDisposed || other.IsDisposed) throw new ObjectDisposedException(GetType().Name);

			if (other.SchemeType != SchemeType) return false;
			if (!other.Uri.Host.Equals(Uri.Host, StringComparison.Ordinal)) return false;

			if (other.Uri.Segments.Length > Uri.Segments.Length) return false;

			// Mirror of IsAncestorOrEqual with the roles swapped: other's segments must be a
			// prefix of this instance's.
			return !other.Uri.Segments.Where((t, i) => !t.Equals(Uri.Segments[i], StringComparison.Ordinal)).Any();
		}

		public static bool CompareFileSystem(UriInfo ui1, UriInfo ui2, FilesComparer filesComparer)
		{
			return filesComparer.Equals(ui1, ui2);
		}
		#endregion

		/// <summary>
		/// For a directory, DirectoryInfo.Create runs and null is returned. For a file, the parent
		/// directory is created first, then FileInfo.Create truncates any existing file, and the
		/// stream is tracked for Close and Dispose.
		/// </summary>
		public Stream Create()
		{
			if (IsDisposed) throw new ObjectDisposedException(GetType().Name);
			switch (SchemeType)
			{
				case Scheme.File:
					if (IsDirectory) _dir.Create();
					else
					{
						_file.Directory.Create();
						FileStream fs = _file.Create();
						_streams.Add(fs);
						return fs;
					}
					return null;
				default:
					throw CreateNotSupportedException("Create");
			}
		}

		/// <summary>
		/// The Http path sends a new copy of the template request and refreshes the metadata cache
		/// from the response. It then records the request, the response and the stream at the same
		/// index so Close can release them together.
		/// </summary>
		public Stream OpenRead()
		{
			if (IsDisposed) throw new ObjectDisposedException(GetType().Name);
			if (IsDirectory) throw new NotSupportedException("Can not open a directory like a file.");

			#region OpenRead
			Stream rst;
			switch (SchemeType)
			{
				case Scheme.File:
					rst = _file.OpenRead();
					_streams.Add(rst);
					return rst;
				case Scheme.Http:
					HttpWebRequest hwr = null;
					HttpWebResponse hwr_ = null;
					rst = null;
					try
					{
						hwr = CopyHttpWebRequest(_httpWebRequestOriginal);

						hwr_ = hwr.GetResponse() as HttpWebResponse;
						HttpGetResponseInfo(hwr_);

						rst = hwr_.GetResponseStream();
						_httpWebRequests.Add(hwr);
						_httpWebResponses.Add(hwr_);
						_streams.Add(rst);
					}
					catch (Exception e)
					{
						WebException webE = e as WebException;
						if (webE != null)
						{
							if (webE.Response != null)
							{
								if (((HttpWebResponse)webE.Response).StatusCode == HttpStatusCode.NotFound)
								{
									_exists = false;
									_lastWriteTime = null;
									_lastWriteTimeUtc = null;
									_length = null;
								}
							}
						}
						if (hwr != null) _httpWebRequests.Remove(hwr);
						if (hwr_ != null)
						{
							_httpWebResponses.Remove(hwr_);
							hwr_.Close();
						}
						if (rst != null)
						{
							_streams.Remove(rst);
							rst.Close();
						}
						throw;
					}
					return rst;
				default:
					throw CreateNotSupportedException("OpenRead");
			}
		}
		#endregion

		/// <summary>
		/// FileInfo.OpenWrite opens without truncating, so writing less than the old content leaves
		/// the old tail bytes in the file.
		/// </summary>
		public Stream OpenWrite()
		{
			if (IsDisposed) throw new ObjectDisposedException(GetType().Name);
			if (IsDirectory) throw new NotSupportedException("Can not open a directory.");
			switch (SchemeType)
			{
				case Scheme.File:
					Stream fs = _file.OpenWrite();
					_streams.Add(fs);
					return fs;
				default:
					throw CreateNotSupportedException("OpenWrite");
			}
		}

		public string Load()
		{
			return Load(null);
		}

		/// <summary>
		/// A File directory returns its direct children's full names, one per line. A file is read
		/// whole, decoded as ASCII when no encoding is given. Http uses the response charset, or
		/// Encoding.Unicode when the server names none. Content longer than int.MaxValue throws
		/// OutOfMemoryException before anything is read.
		/// </summary>
		public string Load(Encoding encoding)
		{
			if (IsDisposed) throw new ObjectDisposedException(GetType().Name);
			Stream rs = null;
			HttpWebRequest hwr = null;
			HttpWebResponse hwr_ = null;
			try
			{
				byte[] im;
				int ir;
				switch (SchemeType)
				{
					case Scheme.File:
						if (IsDirectory)
						{
							StringBuilder sb = new StringBuilder();
							foreach (UriInfo innerUriInfo in EnumerateUriInfos())
							{
								sb.AppendLine(innerUriInfo.FullName);
							}
							return sb.ToString();
						}
						if (_file.Length > int.MaxValue) throw new OutOfMemoryException();
						ir = checked((int)_file.Length);
						// An empty file returns an empty string without opening a stream.
						if (ir == 0) return string.Empty;
						if (encoding == null) encoding = Encoding.ASCII;
						rs = _file.OpenRead();
						break;
					case Scheme.Http:
						hwr = CopyHttpWebRequest(_httpWebRequestOriginal);
						hwr_ = hwr.GetResponse() as HttpWebResponse;
						HttpGetResponseInfo(hwr_);
						if (hwr_.ContentLength > int.MaxValue) throw new OutOfMemoryException();
						// ContentLength is -1 when the server sends no length. That is not 0, so
						// the read goes ahead, and Math.Max below turns the capacity into 0 while
						// CopyTo grows the buffer.
						ir = checked((int)hwr_.ContentLength);
						if (ir == 0) return string.Empty;
						if (encoding == null)
						{
							if (hwr_.CharacterSet != null)
							{
								encoding = Encoding.GetEncoding(hwr_.CharacterSet);
							}
							else
							{
								encoding = Encoding.Unicode;
							}
						}
						rs = hwr_.GetResponseStream();
						break;
					default:
						throw CreateNotSupportedException("Load");
				}
				MemoryStream ms = new MemoryStream(Math.Max(ir, 0));

				rs.CopyTo(ms);
				rs.Close();
				rs = null;
				im = ms.ToArray();
				return encoding.GetString(im, 0, im.Length);
			}
			catch (Exception e)
			{
				// As in OpenRead, a 404 marks the resource absent before the exception is
				// rethrown. The response and the read stream are closed in finally either way.
				WebException webE = e as WebException;
				if (webE != null)
				{
					if (webE.Response != null)
					{
						if (((HttpWebResponse)webE.Response).StatusCode == HttpStatusCode.NotFound)
						{
							_exists = false;
							_lastWriteTime = null;
							_lastWriteTimeUtc = null;
							_length = null;
						}
					}
				}
				if (hwr != null) _httpWebRequests.Remove(hwr);
				if (hwr_ != null) _httpWebResponses.Remove(hwr_);
				throw;
			}
			finally
			{
				if (hwr_ != null) hwr_.Close();
				if (rs != null) rs.Close();
			}
		}

		/// <summary>
		/// The stream is closed even when this instance did not hand it out. For Http, the request
		/// and response at the same index are released as well, which relies on the three lists
		/// staying aligned.
		/// </summary>
		public void Close(Stream stream)
		{
			if (IsDisposed) throw new ObjectDisposedException(GetType().Name);
			if (stream == null) return;
			stream.Close();
			int i = _streams.IndexOf(stream);
			if (i < 0) return;
			_streams.RemoveAt(i);
			switch (SchemeType)
			{
				case Scheme.Http:
					_httpWebRequests.RemoveAt(i);
					_httpWebResponses[i].Close();
					_httpWebResponses.RemoveAt(i);
					break;
			}
		}

		/// <summary>
		/// Closes every tracked stream and, for Http, every tracked response, leaving the instance
		/// usable for new opens.
		/// </summary>
		public void CloseAll()
		{
			if (IsDisposed) throw new ObjectDisposedException(GetType().Name);
			foreach (Stream s in _streams)
			{
				s.Close();
			}
			_streams.Clear();
			switch (SchemeType)
			{
				case Scheme.Http:
					_httpWebRequests.Clear();
					foreach (HttpWebResponse hwr in _httpWebResponses)
					{
						hwr.Close();
					}
					_httpWebResponses.Clear();
					break;
			}
		}

		#region Delete/Recycle
		public void Delete()
		{
			Delete(false);
		}

		/// <summary>
		/// A missing directory is ignored by the catch, and FileInfo.Delete does not throw for a
		/// missing file, so deleting something already gone returns quietly. A non-empty directory
		/// needs recursive set to true.
		/// </summary>
		public void Delete(bool recursive)
		{
			if (IsDisposed) throw new ObjectDisposedException(GetType().Name);
			switch (SchemeType)
			{
				case Scheme.File:
					if (IsDirectory)
					{
						try
						{
							_dir.Delete(recursive);
						}
						catch (DirectoryNotFoundException)
						{
						}
					}
					else _file.Delete();
					break;
				default:
					throw CreateNotSupportedException("Delete");
			}
		}

		/// <summary>
		/// These overloads delete the given items, not this instance; this instance supplies only
		/// the events and DelayToEvent.
		/// </summary>
		public void Delete(IEnumerable<UriInfo> uriInfos)
		{
			ProcessOption dirOption = ProcessOption.ThrowException;
			ProcessOption fileOption = ProcessOption.ThrowException;
			DeleteRecycle(uriInfos, false, ref dirOption, ref fileOption, false);
		}

		public void Delete(IEnumerable<UriInfo> uriInfos, bool recursive)
		{
			ProcessOption dirOption = ProcessOption.ThrowException;
			ProcessOption fileOption = ProcessOption.ThrowException;
			DeleteRecycle(uriInfos, recursive, ref dirOption, ref fileOption, false);
		}

		public void Delete(IEnumerable<UriInfo> uriInfos, bool recursive, ProcessOption dirOption, ProcessOption fileOption)
		{
			DeleteRecycle(uriInfos, recursive, ref dirOption, ref fileOption, false);
		}

		/// <summary>
		/// Sends the item to the recycle bin through the Visual Basic FileSystem class. With
		/// UIOption.OnlyErrorDialogs the shell may show its own error dialogs.
		/// </summary>
		public void Recycle()
		{
			if (IsDisposed) throw new ObjectDisposedException(GetType().Name);
			switch (SchemeType)
			{
				case Scheme.File:
					if (IsDirectory) FileSystem.DeleteDirectory(_dir.FullName, UIOption.OnlyErrorDialogs, RecycleOption.SendToRecycleBin, UICancelOption.ThrowException);
					else FileSystem.DeleteFile(_file.FullName, UIOption.OnlyErrorDialogs, RecycleOption.SendToRecycleBin, UICancelOption.ThrowException);
					break;
				default:
					throw CreateNotSupportedException("Recycle");
			}
		}

		/// <summary>
		/// Recycling always covers a whole directory, so recursive is passed as true.
		/// </summary>
		public void Recycle(IEnumerable<UriInfo> uriInfos)
		{
			ProcessOption dirOption = ProcessOption.ThrowException;
			ProcessOption fileOption = ProcessOption.ThrowException;
			DeleteRecycle(uriInfos, true, ref dirOption, ref fileOption, true);
		}

		public void Recycle(IEnumerable<UriInfo> uriInfos, ProcessOption dirOption, ProcessOption fileOption)
		{
			DeleteRecycle(uriInfos, true, ref dirOption, ref fileOption, true);
		}

		/// <summary>
		/// Walks the items in order. Before each one it may raise a throttled progress event that
		/// can skip or cancel, then it retries the delete or recycle until it succeeds or the
		/// options say to skip, cancel or throw. dirOption and fileOption are ref so that a SkipAll
		/// chosen by the handler holds for the remaining items.
		/// </summary>
		private void DeleteRecycle(IEnumerable<UriInfo> uriInfos, bool recursive, ref ProcessOption dirOption, ref ProcessOption fileOption, bool toRecycle)
		{
			if (uriInfos == null) throw new ArgumentNullException();
			if (IsDisposed) throw new ObjectDisposedException(GetType().Name);

			// DateTimeUtcNow starts at the current time, so with a positive delay no event fires
			// at first. With DelayToEvent at 10000000 (one second), items handled within the first
			// second raise none.
			ProcessEventArgs processEventArgs = new ProcessEventArgs
			{
				ProcessStartDateTimeUtc = DateTime.UtcNow,
				DateTimeUtcNow = DateTime.UtcNow,
				DelayNextEvent = new TimeSpan(DelayToEvent)
			};

			foreach (UriInfo ui in uriInfos)
			{
				if (ui.IsDisposed) throw new ObjectDisposedException(GetType().Name);
				processEventArgs.CurrentTarget = ui;
				if (OnProcessEvent != null && DateTime.UtcNow >= processEventArgs.DateTimeUtcNow + processEventArgs.DelayNextEvent)
				{
					processEventArgs.DateTimeUtcNow = DateTime.UtcNow;
					try
					{
						OnProcessEvent(this, processEventArgs);
					}
					catch (Exception e)
					{
						throw new OnProcessEventException(e.Message, e);
					}
					// Skip is reset to Continue so that only this item is passed over. Cancel ends
					// the loop without a final event.
					if (processEventArgs.SkipCancel == ProcessAction.Skip)
					{
						processEventArgs.SkipCancel = ProcessAction.Continue;
						continue;
					}
					if (processEventArgs.SkipCancel == ProcessAction.Cancel)
					{
						break;
					}
				}
				for (;;)
				{
					try
					{
						if (toRecycle) ui.Recycle();
						else ui.Delete(recursive);
						processEventArgs.CurrentCount++;
						break;
					}
					catch (Exception e)
					{
						// On the File side, an item that no longer exists after the failure counts
						// as deleted, which covers an item removed by someone else in the
						// meantime.
						if (ui.SchemeType == Scheme.File)
						{
							ui.Refresh();
							if (!ui.Exists)
							{
								processEventArgs.CurrentCount++;
								break;
							}
						}
						// The DeleteException carries the count of items done so far. The
						// handler's default Action is the directory or file option in force.
						ProcessExceptionEventArgs processExceptionEventArgs = new ProcessExceptionEventArgs(new DeleteException(ui, processEventArgs.CurrentCount, e.Message, e), ui.IsDirectory ? (ProcessExceptionOption)dirOption : (ProcessExceptionOption)fileOption);
						bool skip = false;
						switch (ui.IsDirectory ? dirOption : fileOption)
						{
							case ProcessOption.ThrowException:
								throw processExceptionEventArgs.Exception;
							case ProcessOption.SkipAll:
								skip = true;
								break;
							// OverwriteAll has no meaning for deletion, so here it behaves like
							// SendEvent and asks the handler; without a handler the exception is
							// thrown.
							case ProcessOption.OverwriteAll:
							case ProcessOption.SendEvent:
								if (OnProcessExceptionEvent == null) throw processExceptionEventArgs.Exception;
								try
								{
									OnProcessExceptionEvent(this, processExceptionEventArgs);
								}
								catch (Exception lE)
								{
									throw new OnProcessEventException(e.Message, lE);
								}
								if (processExceptionEventArgs.Action == ProcessExceptionOption.SkipAll)
								{
									if (ui.IsDirectory) dirOption = ProcessOption.SkipAll;
									else fileOption = ProcessOption.SkipAll;
								}
								switch (processExceptionEventArgs.Action)
								{
									case ProcessExceptionOption.ThrowException:
										throw processExceptionEventArgs.Exception;
									// Cancel leaves the method at once and stops the remaining
									// items.
									case ProcessExceptionOption.Cancel:
										return;
									case ProcessExceptionOption.Skip:
									case ProcessExceptionOption.SkipAll:
										skip = true;
										break;
									case ProcessExceptionOption.Overwrite:
									case ProcessExceptionOption.OverwriteAll:
									// These answers retry the same item from the top of the for
									// loop.
									case ProcessExceptionOption.SendEvent:
										continue;
									default:
										throw new OverflowException("ProcessExceptionOption ProcessExceptionEventArgs.Action value unknown");
								}
								break;
							default:
								throw new OverflowException("ProcessOption dirOption value unknown");
						}
						if (skip) break;
					}
				}
			}
		}
		#endregion

		#region Copy/Move

		public ProcessResult CopyTo(UriInfo target)
		{
			return CopyMoveTo(target, ProcessOption.ThrowException, ProcessOption.ThrowException, false);
		}

		public ProcessResult CopyTo(UriInfo target, ProcessOption dirOption, ProcessOption fileOption)
		{
			return CopyMoveTo(target, dirOption, fileOption, false);
		}

		public ProcessResult MoveTo(UriInfo target)
		{
			return CopyMoveTo(target, ProcessOption.ThrowException, ProcessOption.ThrowException, true);
		}

		public ProcessResult MoveTo(UriInfo target, ProcessOption dirOption, ProcessOption fileOption)
		{
			return CopyMoveTo(target, dirOption, fileOption, true);
		}

		/// <summary>
		/// Copies or moves this item to target. Two directories, or two files, make target the
		/// destination itself, so copying C:\a\ to C:\b\ fills C:\b\ with a's contents and does not
		/// create C:\b\a\. A file sent to a directory lands inside it, so C:\a\x.txt to C:\b\ gives
		/// C:\b\x.txt.
		/// </summary>
		public ProcessResult CopyMoveTo(UriInfo target, ProcessOption dirOption, ProcessOption fileOption, bool toMove)
		{
			if (target == null) throw new ArgumentNullException();
			if (IsDisposed || target.IsDisposed) throw new ObjectDisposedException(GetType().Name);

			if (IsDirectory && !target.IsDirectory) throw new NotSupportedException("Can't copy a directory into a file.");

			// Rejects a target that is this item or lies inside it, since copying a tree into
			// itself would keep meeting its own output.
			if (IsAncestorOrEqual(target)) throw new PathConflictException(new UriInfo(this), new UriInfo(target), 0L, "Can't copy to subdirectory or over it self", null);

			// CurrentCount starts at -1 because CopyMove increments it before the first item,
			// which is then 0.
			ProcessEventArgs processEventArgs = new ProcessEventArgs
			{
				CurrentCount = -1L,
				ProcessStartDateTimeUtc = DateTime.UtcNow,
				DateTimeUtcNow = DateTime.UtcNow,
				DelayNextEvent = new TimeSpan(DelayToEvent),
				BufferSize = BufferSize
			};
			byte[] buffer = new byte[processEventArgs.BufferSize];
			try
			{
				// The child name is escaped before being combined, so a name with spaces or '#'
				// still resolves to one segment under the target.
				if (target.IsDirectory == IsDirectory) CopyMove(this, target, ref dirOption, ref fileOption, ref buffer, ref processEventArgs, toMove);
				else CopyMove(this, Combine(target, Uri.EscapeDataString(Name)), ref dirOption, ref fileOption, ref buffer, ref processEventArgs, toMove);
				// A canceled run gets one final Canceled event here; the nested CopyMove calls
				// return on cancel without raising it.
				if (processEventArgs.SkipCancel == ProcessAction.Cancel && OnProcessEvent != null)
				{
					processEventArgs.CurrentStat = ProcessStat.Canceled;
					processEventArgs.DateTimeUtcNow = DateTime.UtcNow;
					try
					{
						OnProcessEvent(this, processEventArgs);
					}
					catch (Exception e)
					{
						throw new OnProcessEventException(e.Message, e);
					}
				}
			}
			catch (Exception e)
			{
				// Errors from the run get an Interrupted event before being rethrown. Errors that
				// came from a handler are rethrown directly so that handler is not called again.
				if (OnProcessEvent != null && !(e is OnProcessEventException))
				{
					processEventArgs.CurrentStat = ProcessStat.Interrupted;
					processEventArgs.DateTimeUtcNow = DateTime.UtcNow;
					try
					{
						OnProcessEvent(this, processEventArgs);
					}
					catch (Exception lE)
					{
						throw new OnProcessEventException(lE.Message, lE);
					}
				}
				throw;
			}
			// The result follows the state left by the last CopyMove, so a tree whose last item
			// was skipped reports Skipped.
			switch (processEventArgs.CurrentStat)
			{
				case ProcessStat.Canceled:
					return ProcessResult.Canceled;
				case ProcessStat.Ended:
					return ProcessResult.Ended;
				case ProcessStat.Skipped:
					return ProcessResult.Skipped;
				default:
					throw new ApplicationException(string.Format("Return value {0} not expected", processEventArgs.CurrentStat));
			}
		}
		public ProcessResult CopyFrom(IEnumerable<UriInfo> sources)
		{
			return CopyMoveFrom(sources, ProcessOption.ThrowException, ProcessOption.ThrowException, false);
		}

		public ProcessResult CopyFrom(IEnumerable<UriInfo> sources, ProcessOption dirOption, ProcessOption fileOption)
		{
			return CopyMoveFrom(sources, dirOption, fileOption, false);
		}

		public ProcessResult MoveFrom(IEnumerable<UriInfo> sources)
		{
			return CopyMoveFrom(sources, ProcessOption.ThrowException, ProcessOption.ThrowException, true);
		}

		public ProcessResult MoveFrom(IEnumerable<UriInfo> sources, ProcessOption dirOption, ProcessOption fileOption)
		{
			return CopyMoveFrom(sources, dirOption, fileOption, true);
		}

		/// <summary>
		/// When this is a directory, each source goes into it under its own name. When this is a
		/// file, exactly one non-null file source is accepted and copied onto it. ref options and
		/// the shared ProcessEventArgs carry SkipAll and OverwriteAll decisions from one source to
		/// the next.
		/// </summary>
		public ProcessResult CopyMoveFrom(IEnumerable<UriInfo> sources, ProcessOption dirOption, ProcessOption fileOption, bool toMove)
		{
			if (sources == null) throw new ArgumentNullException();
			if (IsDisposed) throw new ObjectDisposedException(GetType().Name);

			ProcessEventArgs processEventArgs = new ProcessEventArgs
			{
				CurrentCount = -1L,
				ProcessStartDateTimeUtc = DateTime.UtcNow,
				DateTimeUtcNow = DateTime.UtcNow,
				DelayNextEvent = new TimeSpan(DelayToEvent),
				BufferSize = BufferSize
			};
			byte[] buffer = new byte[processEventArgs.BufferSize];
			try
			{
				UriInfo target;

				if (IsDirectory)
				{
					foreach (UriInfo source in sources)
					{
						// Start is set before each source, so an empty or all-null list leaves
						// Start, which becomes Ended below. Otherwise the result reflects only the
						// last source: with three sources where the first is skipped and the last
						// ends normally, the run returns Ended.
						processEventArgs.CurrentStat = ProcessStat.Start;
						if (source == null) continue;
						if (source.IsDisposed) throw new ObjectDisposedException(GetType().Name);
						// This directory lying inside the source, or being the source, is a
						// conflict. It is reported as a PathConflictException against the would-be
						// target, and without a handler it is thrown.
						if (IsDescendantOrEqual(source))
						{
							ProcessExceptionEventArgs exceptionContainer;
							if (source.IsDirectory) exceptionContainer = new ProcessExceptionEventArgs(new PathConflictException(new UriInfo(source), Combine(this, SetAsDirectory(Uri.EscapeDataString(source.Name), SchemeType)), processEventArgs.CurrentCount, "Can't move to subdirectory or over it self", null), (ProcessExceptionOption)dirOption);
							else exceptionContainer = new ProcessExceptionEventArgs(new PathConflictException(new UriInfo(source), Combine(this, Uri.EscapeDataString(source.Name)), processEventArgs.CurrentCount, "Can't move to subdirectory or over it self", null), (ProcessExceptionOption)fileOption);
							// Overwrite, OverwriteAll and SendEvent raise the same event again, so
							// only Skip, Cancel or ThrowException end this loop.
							for (;;)
							{
								if (OnProcessExceptionEvent == null) throw exceptionContainer.Exception;
								try
								{
									OnProcessExceptionEvent(this, exceptionContainer);
								}
								catch (Exception e)
								{
									throw new OnProcessEventException(e.Message, e);
								}
								if (exceptionContainer.Action == ProcessExceptionOption.SkipAll)
								{
									if (source.IsDirectory) dirOption = ProcessOption.SkipAll;
									else fileOption = ProcessOption.SkipAll;
								}
								else if (exceptionContainer.Action == ProcessExceptionOption.OverwriteAll)
								{
									if (source.IsDirectory) dirOption = ProcessOption.OverwriteAll;
									else fileOption = ProcessOption.OverwriteAll;
								}
								switch (exceptionContainer.Action)
								{
									case ProcessExceptionOption.ThrowException:
										throw exceptionContainer.Exception;
									case ProcessExceptionOption.Cancel:
										processEventArgs.SkipCancel = ProcessAction.Cancel;
										goto End;
									case ProcessExceptionOption.Skip:
									case ProcessExceptionOption.SkipAll:
										processEventArgs.CurrentStat = ProcessStat.Skipped;
										break;
									case ProcessExceptionOption.Overwrite:
									case ProcessExceptionOption.OverwriteAll:
									case ProcessExceptionOption.SendEvent:
										continue;
									default:
										throw new OverflowException("ProcessExceptionOption ProcessExceptionEventArgs.Action value unknown");
								}
								break;
							}
							// A skipped conflict moves on to the next source without copying
							// anything.
							continue;
						}
						if (source.IsDirectory) CopyMove(source, Combine(this, SetAsDirectory(Uri.EscapeDataString(source.Name), SchemeType)), ref dirOption, ref fileOption, ref buffer, ref processEventArgs, toMove);
						else CopyMove(source, Combine(this, Uri.EscapeDataString(source.Name)), ref dirOption, ref fileOption, ref buffer, ref processEventArgs, toMove);
						if (processEventArgs.SkipCancel == ProcessAction.Cancel) break;
					}
					if (processEventArgs.CurrentStat == ProcessStat.Start) processEventArgs.CurrentStat = ProcessStat.Ended;
					goto End;
				}
				processEventArgs.CurrentStat = ProcessStat.Start;
				using (IEnumerator<UriInfo> sources_ = sources.GetEnumerator())
				{
					// An empty sequence returns Ended at once, with no events.
					if (!sources_.MoveNext()) return ProcessResult.Ended;
					// Leading nulls are passed over; a sequence that holds only nulls throws
					// ArgumentNullException.
					while (sources_.Current == null)
					{
						if (!sources_.MoveNext()) throw new ArgumentNullException();
					}
					target = sources_.Current;
					if (target.IsDisposed) throw new ObjectDisposedException(GetType().Name);

					if (target.IsDirectory) throw new NotSupportedException("Can't copy a directory into a file.");

					// Any second non-null source is refused, while trailing nulls are ignored.
					while (sources_.MoveNext())
					{
						if (sources_.Current != null) throw new NotSupportedException("Can't copy multiple file into one file.");
					}
					if (IsEqual(target))
					{
						throw new PathConflictException(new UriInfo(target), new UriInfo(this), 0L, "Can't copy over it self", null);
					}
					CopyMove(target, this, ref dirOption, ref fileOption, ref buffer, ref processEventArgs, toMove);
				}
			// Reached after a directory loop or a cancel. Only a canceled run raises the final
			// Canceled event; other outcomes have already been reported by CopyMove.
			End:
				if (processEventArgs.SkipCancel == ProcessAction.Cancel && OnProcessEvent != null)
				{
					processEventArgs.CurrentStat = ProcessStat.Canceled;
					try
					{
						OnProcessEvent(this, processEventArgs);
					}
					catch (Exception e)
					{
						throw new OnProcessEventException(e.Message, e);
					}
				}
			}
			catch (Exception e)
			{
				if (OnProcessEvent != null && !(e is OnProcessEventException))
				{
					processEventArgs.CurrentStat = ProcessStat.Interrupted;
					processEventArgs.DateTimeUtcNow = DateTime.UtcNow;
					try
					{
						OnProcessEvent(this, processEventArgs);
					}
					catch (Exception lE)
					{
						throw new OnProcessEventException(lE.Message, lE);
					}
				}
				throw;
			}
			switch (processEventArgs.CurrentStat)
			{
				case ProcessStat.Canceled:
					return ProcessResult.Canceled;
				case ProcessStat.Ended:
					return ProcessResult.Ended;
				case ProcessStat.Skipped:
					return ProcessResult.Skipped;
				default:
					throw new ApplicationException(string.Format("Return value {0} not expected", processEventArgs.CurrentStat));
			}
		}
		public event EventHandler<ProcessEventArgs> OnProcessEvent;
		public event EventHandler<ProcessExceptionEventArgs> OnProcessExceptionEvent;
		/// <summary>
		/// Copies or moves one item and, for a directory, recurses into its children, sharing the
		/// caller's buffer, options and ProcessEventArgs by ref. The order is: check whether the
		/// target exists, raise the start event, create the target directory or open the target
		/// file (trying a native rename first when moving), stream the bytes, copy timestamps,
		/// report the end, recurse into children, then delete the source when moving. Each failing
		/// step asks OnProcessExceptionEvent and jumps back to its retry label or on to Finalize.
		/// </summary>
		private void CopyMove(UriInfo source, UriInfo target, ref ProcessOption dirOption, ref ProcessOption fileOption, ref byte[] buffer, ref ProcessEventArgs processEventArgs, bool toMove)
		{
			processEventArgs.CurrentStat = ProcessStat.Start;
			processEventArgs.CurrentSource = source;
			processEventArgs.CurrentTarget = target;
			// The count moves forward once per item, directories included, so the first item of a
			// run is 0.
			processEventArgs.CurrentCount++;
			processEventArgs.CurrentReadPosition = 0L;
			processEventArgs.LastLengthRead = 0L;
			processEventArgs.DateTimeUtcNow = DateTime.UtcNow;
			// Reset per item so that a skip set for the previous item does not carry over.
			processEventArgs.SkipCancel = ProcessAction.Continue;

			Stream targetStream = null;
			// Set when a native rename moved the whole item at once. It then bypasses timestamp
			// copying, recursion into children and deletion of the source, all of which the rename
			// already covered.
			bool sourceOpenNoRead = false;
			bool isExist;

			try
			{
				#region Target.Exist Event
			// Retry point for the existence check; an HTTP target is rejected here because this
			// class cannot write over HTTP.
			TargetExistEvent:
				try
				{
					switch (target.SchemeType)
					{
						case Scheme.File:
							if (target.IsDirectory) isExist = target._dir.Exists;
							else isExist = target._file.Exists;
							break;
						case Scheme.Http:
							throw new NotSupportedException(string.Format("Target.SchemeType '{0}' is read only", target.SchemeType));
						default:
							throw new InternalErrorException(string.Format("Target.SchemeType '{0}' value unknown", target.SchemeType));
					}
					if (isExist)
					{
						// An existing target under SkipAll is skipped before any event or I/O.
						if ((target.IsDirectory && dirOption == ProcessOption.SkipAll) || (!target.IsDirectory && fileOption == ProcessOption.SkipAll))
						{
							processEventArgs.SkipCancel = ProcessAction.Skip;
							processEventArgs.CurrentStat = ProcessStat.Skipped;
							return;
						}
					}
				}
				catch (Exception e)
				{
					if (targetStream != null)
					{
						targetStream.Close();
						targetStream = null;
					}
					ProcessExceptionEventArgs processExceptionEventArgs = new ProcessExceptionEventArgs(new TargetAccessException(source, target, processEventArgs.CurrentCount, e.Message, e), (ProcessExceptionOption)dirOption);
					for (;;)
					{
						if (OnProcessExceptionEvent == null) throw processExceptionEventArgs.Exception;
						try
						{
							OnProcessExceptionEvent(this, processExceptionEventArgs);
						}
						catch (Exception lE)
						{
							throw new OnProcessEventException(lE.Message, lE);
						}
						if (processExceptionEventArgs.Action == ProcessExceptionOption.SkipAll)
						{
							if (target.IsDirectory) dirOption = ProcessOption.SkipAll;
							else fileOption = ProcessOption.SkipAll;
						}
						else if (processExceptionEventArgs.Action == ProcessExceptionOption.OverwriteAll)
						{
							if (target.IsDirectory) dirOption = ProcessOption.OverwriteAll;
							else fileOption = ProcessOption.OverwriteAll;
						}
						switch (processExceptionEventArgs.Action)
						{
							case ProcessExceptionOption.ThrowException:
								throw processExceptionEventArgs.Exception;
							case ProcessExceptionOption.Cancel:
								processEventArgs.SkipCancel = ProcessAction.Cancel;
								processEventArgs.CurrentStat = ProcessStat.Canceled;
								return;
							case ProcessExceptionOption.Skip:
							case ProcessExceptionOption.SkipAll:
								processEventArgs.SkipCancel = ProcessAction.Skip;
								processEventArgs.CurrentStat = ProcessStat.Skipped;
								return;
							case ProcessExceptionOption.Overwrite:
							case ProcessExceptionOption.OverwriteAll:
							case ProcessExceptionOption.SendEvent:
								// Overwrite and SendEvent refresh the cached state and run the
								// existence check again. If the refresh itself fails, that failure
								// becomes the next TargetAccessException and the handler is asked
								// again.
								try
								{
									switch (target.SchemeType)
									{
										case Scheme.File:
											if (target.IsDirectory) target._dir.Refresh();
											else target._file.Refresh();
											break;
									}
									goto TargetExistEvent;
								}
								catch (Exception loE)
								{
									processExceptionEventArgs = new ProcessExceptionEventArgs(new TargetAccessException(source, target, processEventArgs.CurrentCount, loE.Message, loE), (ProcessExceptionOption)dirOption);
									break;
								}
							default:
								throw new InternalErrorException(string.Format("ProcessExceptionOption ProcessExceptionEventArgs.Action '{0}' value unknown", processExceptionEventArgs.Action));
						}
					}
				}
				#endregion

				#region Event
				// The start event is raised for every item without throttling. The handler may
				// change the buffer size or ask to skip or cancel before the target is touched.
				if (OnProcessEvent != null)
				{
					try
					{
						OnProcessEvent(this, processEventArgs);
					}
					catch (Exception lE)
					{
						throw new OnProcessEventException(lE.Message, lE);
					}
					// A new size is applied at once unless the item is being canceled, in which
					// case the old size is restored in the event arguments.
					if (buffer.Length != processEventArgs.BufferSize)
					{
						if (processEventArgs.SkipCancel == ProcessAction.Cancel)
						{
							processEventArgs.BufferSize = buffer.Length;
						}
						else
						{
							CopyMoveToBufferResize(ref source, ref target, ref dirOption, ref fileOption, ref buffer, ref processEventArgs);
						}
					}
					if (processEventArgs.SkipCancel != ProcessAction.Continue) goto Finalize;
				}
				#endregion

				#region OpenOperation
				processEventArgs.CurrentStat = ProcessStat.InProgress;

				// Directory targets are created, or reused when overwrite was chosen. Their
				// contents are copied later by the recursion after Finalize.
				if (target.IsDirectory)
				{
					#region Target Directory, create it
					// A local overwrite decision for this item only. It becomes OverwriteAll when
					// the handler answers Overwrite once, without changing dirOption for later
					// items.
					ProcessOption exOption = dirOption;
				OpenDirectoryExistEvent:
					try
					{
						switch (target.SchemeType)
						{
							case Scheme.File:
							weCreate:
								while (isExist && exOption != ProcessOption.OverwriteAll)
								{
									switch (CopyMoveTargetExist(ref source, ref target, ref dirOption, ref processEventArgs))
									{
										case -1:
											goto Finalize;
										case 0:
											target._dir.Refresh();
											isExist = target._dir.Exists;
											continue;
										case 1:
											exOption = ProcessOption.OverwriteAll;
											break;
										default:
											throw new InternalErrorException("The process CopyMove at 'Copy Directory', CopyMoveTargetExist(..) return an unknown value");
									}
									break;
								}
								// When moving onto a missing target, a single rename of the whole
								// tree is tried first. The trailing separator is cut off and the
								// \\?\ prefix added, which lets Win32 file calls accept long
								// paths: 'C:\a\src\' becomes '\\?\C:\a\src'.
								if (toMove && !isExist)
								{
									switch (source.SchemeType)
									{
										case Scheme.File:
											if (!NUD.FileManagement.MoveFileExW("\\\\?\\" + source._dir.FullName.Substring(0, source._dir.FullName.Length - 1), "\\\\?\\" + target._dir.FullName.Substring(0, target._dir.FullName.Length - 1), 0))
											{
												int errorCode = (int)NUD.ErrorHandling.GetLastError();
												switch (errorCode)
												{
													case (int)NUD.ErrorHandling.SystemErrorCodes.ERROR_FILE_EXISTS:
													case (int)NUD.ErrorHandling.SystemErrorCodes.ERROR_ALREADY_EXISTS:
														if (exOption != ProcessOption.OverwriteAll) throw new TargetAlreadyExistsException(source, target, processEventArgs.CurrentCount, NUD.ErrorHandling.GetErrorMessage(errorCode), new IOException(NUD.ErrorHandling.GetErrorMessage(errorCode), NUD.ErrorHandling.GetException(errorCode)));
														break;
													// A rename cannot cross volumes, so this error falls
													// through to creating the directory and moving
													// children one by one.
													case (int)NUD.ErrorHandling.SystemErrorCodes.ERROR_NOT_SAME_DEVICE:
														break;
													case (int)NUD.ErrorHandling.SystemErrorCodes.ERROR_ACCESS_DENIED:
														throw new IOException(NUD.ErrorHandling.GetErrorMessage(errorCode), NUD.ErrorHandling.GetException(errorCode));
													default:
														throw new IOException(NUD.ErrorHandling.GetErrorMessage(errorCode), NUD.ErrorHandling.GetException(errorCode));
												}
											}
											else
											{
												sourceOpenNoRead = true;
												goto End;
											}
											break;
									}
								}

								// 'Already exists' answers re-read the directory. If it is really
								// there and overwrite was chosen, it is reused as is; otherwise
								// control goes back to weCreate to ask again.
								if (!NUD.DirectoryManagement.CreateDirectoryW("\\\\?\\" + target._dir.FullName.Substring(0, target._dir.FullName.Length - 1), IntPtr.Zero))
								{
									int errorCode = (int)NUD.ErrorHandling.GetLastError();
									switch (errorCode)
									{
										case (int)NUD.ErrorHandling.SystemErrorCodes.ERROR_SUCCESS:
										case (int)NUD.ErrorHandling.SystemErrorCodes.ERROR_FILE_EXISTS:
										case (int)NUD.ErrorHandling.SystemErrorCodes.ERROR_ALREADY_EXISTS:
											target._dir.Refresh();
											isExist = target._dir.Exists;
											if (!isExist) throw new IOException(NUD.ErrorHandling.GetErrorMessage(errorCode), NUD.ErrorHandling.GetException(errorCode));
											if (exOption == ProcessOption.OverwriteAll) goto End;
											goto weCreate;
										default:
											throw new IOException(NUD.ErrorHandling.GetErrorMessage(errorCode), NUD.ErrorHandling.GetException(errorCode));
									}
								}
								else goto End;
							default:
								throw new InternalErrorException(string.Format("The process CopyMove at 'Copy Directory', when create, schemeType '{0}' has to be unreachable", target.SchemeType));
						}
					}
					#region catch
					catch (Exception e)
					{
						ProcessExceptionEventArgs processExceptionEventArgs;
						// An existing-target error is passed on unchanged, while any other error
						// is wrapped as TargetCreateException.
						if (e is TargetAlreadyExistsException) processExceptionEventArgs = new ProcessExceptionEventArgs(e, (ProcessExceptionOption)dirOption);
						else processExceptionEventArgs = new ProcessExceptionEventArgs(new TargetCreateException(source, target, processEventArgs.CurrentCount, e.Message, e), (ProcessExceptionOption)dirOption);
						for (;;)
						{
							if (OnProcessExceptionEvent == null) throw processExceptionEventArgs.Exception;
							try
							{
								OnProcessExceptionEvent(this, processExceptionEventArgs);
							}
							catch (Exception lE)
							{
								throw new OnProcessEventException(lE.Message, lE);
							}
							if (processExceptionEventArgs.Action == ProcessExceptionOption.SkipAll) dirOption = ProcessOption.SkipAll;
							else if (processExceptionEventArgs.Action == ProcessExceptionOption.OverwriteAll) dirOption = ProcessOption.OverwriteAll;
							// Overwrite applies to this item's retry through exOption, while
							// OverwriteAll also sticks in dirOption for later items.
							if (processExceptionEventArgs.Action == ProcessExceptionOption.Overwrite || processExceptionEventArgs.Action == ProcessExceptionOption.OverwriteAll) exOption = ProcessOption.OverwriteAll;
							switch (processExceptionEventArgs.Action)
							{
								case ProcessExceptionOption.ThrowException:
									throw processExceptionEventArgs.Exception;
								case ProcessExceptionOption.Cancel:
									processEventArgs.SkipCancel = ProcessAction.Cancel;
									goto Finalize;
								case ProcessExceptionOption.Skip:
								case ProcessExceptionOption.SkipAll:
									processEventArgs.SkipCancel = ProcessAction.Skip;
									goto Finalize;
								case ProcessExceptionOption.Overwrite:
								case ProcessExceptionOption.OverwriteAll:
								case ProcessExceptionOption.SendEvent:
									try
									{
										switch (target.SchemeType)
										{
											case Scheme.File:
												target._dir.Refresh();
												isExist = target._dir.Exists;
												break;
											default:
												throw new InternalErrorException(string.Format("The process CopyMove at 'Copy Directory', when send event, schemeType '{0}' has to be unreachable", target.SchemeType));
										}
										// Retries re-enter the creation step with fresh existence
										// state.
										goto OpenDirectoryExistEvent;
									}
									catch (Exception loE)
									{
										processExceptionEventArgs = new ProcessExceptionEventArgs(new TargetAccessException(source, target, processEventArgs.CurrentCount, loE.Message, loE), (ProcessExceptionOption)dirOption);
										break;
									}
								default:
									throw new InternalErrorException("ProcessExceptionOption ProcessExceptionEventArgs.Action value unknown");
							}
						}
					}
					#endregion
					#endregion
				}
				else
				{
					#region Target File, write stream open
					// File target: after the existence decision, a move tries a native rename, and
					// otherwise the target file is created and the bytes are streamed into it.
					ProcessOption exOption = fileOption;
				OpenFileExistEvent:
					try
					{
						switch (target.SchemeType)
						{
							case Scheme.File:
							weCreate:
								while (isExist && exOption != ProcessOption.OverwriteAll)
								{
									switch (CopyMoveTargetExist(ref source, ref target, ref fileOption, ref processEventArgs))
									{
										case -1:
											goto Finalize;
										case 0:
											target._file.Refresh();
											isExist = target._file.Exists;
											continue;
										case 1:
											exOption = ProcessOption.OverwriteAll;
											break;
										default:
											throw new InternalErrorException("The process CopyMove at 'Copy File', CopyMoveTargetExist(..) return an unknown value");
									}
									break;
								}
								// The native move replaces an existing file only when overwrite
								// was chosen for this item.
								if (toMove)
								{
									switch (source.SchemeType)
									{
										case Scheme.File:
											if (!NUD.FileManagement.MoveFileExW("\\\\?\\" + source._file.FullName, "\\\\?\\" + target._file.FullName, exOption == ProcessOption.OverwriteAll ? NUD.FileManagement.MoveFileFlags.MOVEFILE_REPLACE_EXISTING : 0))
											{
												int errorCode = (int)NUD.ErrorHandling.GetLastError();
												switch (errorCode)
												{
													case (int)NUD.ErrorHandling.SystemErrorCodes.ERROR_FILE_EXISTS:
													case (int)NUD.ErrorHandling.SystemErrorCodes.ERROR_ALREADY_EXISTS:
														// An 'exists' error for a target just seen as
														// missing means it appeared in between, and is
														// reported as an IOException.
														if (!isExist) throw new IOException(NUD.ErrorHandling.GetErrorMessage(errorCode), NUD.ErrorHandling.GetException(errorCode));
														if (exOption != ProcessOption.OverwriteAll) throw new TargetAlreadyExistsException(source, target, processEventArgs.CurrentCount, NUD.ErrorHandling.GetErrorMessage(errorCode), new IOException(NUD.ErrorHandling.GetErrorMessage(errorCode), NUD.ErrorHandling.GetException(errorCode)));
														break;
													// Across volumes the rename is impossible; the code
													// falls through to copying the bytes and deletes the
													// source afterwards.
													case (int)NUD.ErrorHandling.SystemErrorCodes.ERROR_NOT_SAME_DEVICE:
														break;
													default:
														throw new IOException(NUD.ErrorHandling.GetErrorMessage(errorCode), NUD.ErrorHandling.GetException(errorCode));
												}
											}
											else
											{
												sourceOpenNoRead = true;
												goto End;
											}
											break;
									}
								}

								// Checks once more right before creating, so a target that
								// appeared since the first check goes back through the overwrite
								// decision.
								if (!isExist && exOption != ProcessOption.OverwriteAll)
								{
									target._file.Refresh();
									isExist = target._file.Exists;
									if (isExist) goto weCreate;
								}
								// FileInfo.Create truncates an existing file, so nothing of the
								// old content survives.
								targetStream = target._file.Create();
								break;
							default:
								throw new InternalErrorException(string.Format("The process CopyMove at 'Target open write stream', schemeType '{0}' has to be unreachable", target.SchemeType));
						}
					}
					#region catch
					catch (Exception e)
					{
						if (targetStream != null)
						{
							targetStream.Close();
							targetStream = null;
						}
						ProcessExceptionEventArgs processExceptionEventArgs;
						if (e is TargetAlreadyExistsException) processExceptionEventArgs = new ProcessExceptionEventArgs(e, (ProcessExceptionOption)fileOption);
						else processExceptionEventArgs = new ProcessExceptionEventArgs(new TargetOpenWriteException(source, target, processEventArgs.CurrentCount, e.Message, e), (ProcessExceptionOption)fileOption);
						for (;;)
						{
							if (OnProcessExceptionEvent == null) throw processExceptionEventArgs.Exception;
							try
							{
								OnProcessExceptionEvent(this, processExceptionEventArgs);
							}
							catch (Exception lE)
							{
								throw new OnProcessEventException(lE.Message, lE);
							}
							if (processExceptionEventArgs.Action == ProcessExceptionOption.SkipAll) fileOption = ProcessOption.SkipAll;
							else if (processExceptionEventArgs.Action == ProcessExceptionOption.OverwriteAll) fileOption = ProcessOption.OverwriteAll;
							if (processExceptionEventArgs.Action == ProcessExceptionOption.Overwrite || processExceptionEventArgs.Action == ProcessExceptionOption.OverwriteAll) exOption = ProcessOption.OverwriteAll;
							switch (processExceptionEventArgs.Action)
							{
								case ProcessExceptionOption.ThrowException:
									throw processExceptionEventArgs.Exception;
								case ProcessExceptionOption.Cancel:
									processEventArgs.SkipCancel = ProcessAction.Cancel;
									goto Finalize;
								case ProcessExceptionOption.Skip:
								case ProcessExceptionOption.SkipAll:
									processEventArgs.SkipCancel = ProcessAction.Skip;
									goto Finalize;
								case ProcessExceptionOption.Overwrite:
								case ProcessExceptionOption.OverwriteAll:
								case ProcessExceptionOption.SendEvent:
									try
									{
										switch (target.SchemeType)
										{
											case Scheme.File:
												target._file.Refresh();
												isExist = target._file.Exists;
												break;
											default:
												throw new InternalErrorException(string.Format("The process CopyMove at 'Target.Exist Event', when send event, schemeType '{0}' has to be unreachable", target.SchemeType));
										}
										goto OpenFileExistEvent;
									}
									catch (Exception loE)
									{
										processExceptionEventArgs = new ProcessExceptionEventArgs(new TargetAccessException(source, target, processEventArgs.CurrentCount, loE.Message, loE), (ProcessExceptionOption)dirOption);
										break;
									}
								default:
									throw new InternalErrorException(string.Format("ProcessExceptionOption ProcessExceptionEventArgs.Action '{0}' value unknown", processExceptionEventArgs.Action));
							}
						}
					}
					#endregion
					#endregion

					// The HTTP response is kept apart from the stream so that finally can close
					// both.
					Stream sourceStream = null;
					HttpWebResponse hwr00 = null;
					try
					{
						#region Source Open Read
					OpenFileSourceOpenReadException:
						try
						{
							switch (source.SchemeType)
							{
								case Scheme.File:
									sourceStream = source._file.OpenRead();
									break;
								// An HTTP source is fetched with a new request, and its metadata
								// cache is updated from this response so later timestamp copies
								// need no extra request.
								case Scheme.Http:
									try
									{
										hwr00 = CopyHttpWebRequest(source._httpWebRequestOriginal).GetResponse() as HttpWebResponse;
										source._lastWriteTime = hwr00.LastModified;
										source._lastWriteTimeUtc = new DateTimeOffset(hwr00.LastModified).UtcDateTime;
										source._length = hwr00.ContentLength;
										source._exists = true;
										sourceStream = hwr00.GetResponseStream();
									}
									catch (Exception e)
									{
										WebException webE = e as WebException;
										if (webE != null)
										{
											if (webE.Response != null)
											{
												if (((HttpWebResponse)webE.Response).StatusCode == HttpStatusCode.NotFound)
												{
													source._exists = false;
													source._lastWriteTime = null;
													source._lastWriteTimeUtc = null;
													source._length = null;
												}
											}
										}
										throw;
									}
									break;
								default:
									throw new InternalErrorException(string.Format("The process CopyMove at 'Source open read stream', schemeType '{0}' has to be unreachable", target.SchemeType));
							}
						}
						catch (Exception e)
						{
							if (sourceStream != null)
							{
								sourceStream.Close();
								sourceStream = null;
							}
							if (hwr00 != null)
							{
								hwr00.Close();
								hwr00 = null;
							}

							// There is a single handler call here with no loop; Overwrite,
							// OverwriteAll and SendEvent retry the open by jumping back to its
							// label.
							ProcessExceptionEventArgs processExceptionEventArgs = new ProcessExceptionEventArgs(new SourceFileOpenReadException(source, target, processEventArgs.CurrentCount, e.Message, e), (ProcessExceptionOption)fileOption);
							if (OnProcessExceptionEvent == null) throw processExceptionEventArgs.Exception;
							try
							{
								OnProcessExceptionEvent(this, processExceptionEventArgs);
							}
							catch (Exception lE)
							{
								throw new OnProcessEventException(lE.Message, lE);
							}
							if (processExceptionEventArgs.Action == ProcessExceptionOption.SkipAll) fileOption = ProcessOption.SkipAll;
							else if (processExceptionEventArgs.Action == ProcessExceptionOption.OverwriteAll) fileOption = ProcessOption.OverwriteAll;
							switch (processExceptionEventArgs.Action)
							{
								case ProcessExceptionOption.ThrowException:
									throw processExceptionEventArgs.Exception;
								case ProcessExceptionOption.Cancel:
									processEventArgs.SkipCancel = ProcessAction.Cancel;
									goto Finalize;
								case ProcessExceptionOption.Skip:
								case ProcessExceptionOption.SkipAll:
									processEventArgs.SkipCancel = ProcessAction.Skip;
									goto Finalize;
								case ProcessExceptionOption.Overwrite:
								case ProcessExceptionOption.OverwriteAll:
								case ProcessExceptionOption.SendEvent:
									goto OpenFileSourceOpenReadException;
								default:
									throw new InternalErrorException(string.Format("ProcessExceptionOption ProcessExceptionEventArgs.Action '{0}' value unknown", processExceptionEventArgs.Action));
							}
						}
						#endregion

						#region CopyLoop
						int readBytes;
					// One buffer is read per pass; a read of 0 bytes means end of stream and
					// leaves the loop.
					CopyLoop:
						try
						{
							readBytes = sourceStream.Read(buffer, 0, buffer.Length);
						}
						catch (Exception e)
						{
							ProcessExceptionEventArgs processExceptionEventArgs = new ProcessExceptionEventArgs(new SourceReadStreamException(source, target, processEventArgs.CurrentCount, e.Message, e), (ProcessExceptionOption)fileOption);
							if (OnProcessExceptionEvent == null) throw processExceptionEventArgs.Exception;
							try
							{
								OnProcessExceptionEvent(this, processExceptionEventArgs);
							}
							catch (Exception lE)
							{
								throw new OnProcessEventException(lE.Message, lE);
							}
							if (processExceptionEventArgs.Action == ProcessExceptionOption.SkipAll) fileOption = ProcessOption.SkipAll;
							else if (processExceptionEventArgs.Action == ProcessExceptionOption.OverwriteAll) fileOption = ProcessOption.OverwriteAll;
							switch (processExceptionEventArgs.Action)
							{
								case ProcessExceptionOption.ThrowException:
									throw processExceptionEventArgs.Exception;
								case ProcessExceptionOption.Cancel:
									// CopyMoveSkipOrCancel closes both streams, deletes the
									// partial target and rolls back the byte counters before the
									// item ends.
									CopyMoveSkipOrCancel(ref sourceStream, ref hwr00, ref target, ref targetStream, ref processEventArgs);
									processEventArgs.SkipCancel = ProcessAction.Cancel;
									goto Finalize;
								case ProcessExceptionOption.Skip:
								case ProcessExceptionOption.SkipAll:
									CopyMoveSkipOrCancel(ref sourceStream, ref hwr00, ref target, ref targetStream, ref processEventArgs);
									processEventArgs.SkipCancel = ProcessAction.Skip;
									goto Finalize;
								// Overwrite on a read error discards the partial target and starts
								// the whole file over from the target-open step.
								case ProcessExceptionOption.Overwrite:
								case ProcessExceptionOption.OverwriteAll:
									CopyMoveSkipOrCancel(ref sourceStream, ref hwr00, ref target, ref targetStream, ref processEventArgs);
									goto OpenFileExistEvent;
								// SendEvent retries the same read with the same buffer.
								case ProcessExceptionOption.SendEvent:
									goto CopyLoop;
								default:
									throw new InternalErrorException(string.Format("ProcessExceptionOption ProcessExceptionEventArgs.Action '{0}' value unknown", processExceptionEventArgs.Action));
							}
						}
						if (readBytes > 0)
						{
						// Retry point for writing the chunk just read.
						DoWrite:
							try
							{
								targetStream.Write(buffer, 0, readBytes);
							}
							catch (Exception e)
							{
								ProcessExceptionEventArgs processExceptionEventArgs = new ProcessExceptionEventArgs(new TargetWriteStreamException(source, target, processEventArgs.CurrentCount, e.Message, e), (ProcessExceptionOption)fileOption);
								if (OnProcessExceptionEvent == null) throw processExceptionEventArgs.Exception;
								try
								{
									OnProcessExceptionEvent(this, processExceptionEventArgs);
								}
								catch (Exception lE)
								{
									throw new OnProcessEventException(lE.Message, lE);
								}
								if (processExceptionEventArgs.Action == ProcessExceptionOption.SkipAll) fileOption = ProcessOption.SkipAll;
								else if (processExceptionEventArgs.Action == ProcessExceptionOption.OverwriteAll) fileOption = ProcessOption.OverwriteAll;
								switch (processExceptionEventArgs.Action)
								{
									case ProcessExceptionOption.ThrowException:
										throw processExceptionEventArgs.Exception;
									case ProcessExceptionOption.Cancel:
										CopyMoveSkipOrCancel(ref sourceStream, ref hwr00, ref target, ref targetStream, ref processEventArgs);
										processEventArgs.SkipCancel = ProcessAction.Cancel;
										goto Finalize;
									case ProcessExceptionOption.Skip:
									case ProcessExceptionOption.SkipAll:
										CopyMoveSkipOrCancel(ref sourceStream, ref hwr00, ref target, ref targetStream, ref processEventArgs);
										processEventArgs.SkipCancel = ProcessAction.Skip;
										goto Finalize;
									case ProcessExceptionOption.Overwrite:
									case ProcessExceptionOption.OverwriteAll:
										CopyMoveSkipOrCancel(ref sourceStream, ref hwr00, ref target, ref targetStream, ref processEventArgs);
										goto OpenFileExistEvent;
									// SendEvent rewrites the same chunk; the stream position was
									// not advanced by the failed read of the source.
									case ProcessExceptionOption.SendEvent:
										goto DoWrite;
									default:
										throw new InternalErrorException(string.Format("ProcessExceptionOption ProcessExceptionEventArgs.Action '{0}' value unknown", processExceptionEventArgs.Action));
								}
							}
							// The counters move only after a successful write, so they count bytes
							// that reached the target.
							processEventArgs.CurrentReadPosition += readBytes;
							processEventArgs.TotalReadByte += readBytes;
							processEventArgs.LastLengthRead += readBytes;
							if (OnProcessEvent != null)
							{
								DateTime now = DateTime.UtcNow;
								// Progress events in the loop are throttled by DelayNextEvent,
								// unlike the start event of each item.
								if (now >= processEventArgs.DateTimeUtcNow + processEventArgs.DelayNextEvent)
								{
									processEventArgs.DateTimeUtcNow = now;
									try
									{
										OnProcessEvent(this, processEventArgs);
									}
									catch (Exception lE)
									{
										throw new OnProcessEventException(lE.Message, lE);
									}
									processEventArgs.LastLengthRead = 0L;
									if (buffer.Length != processEventArgs.BufferSize)
									{
										if (processEventArgs.SkipCancel == ProcessAction.Cancel)
										{
											processEventArgs.BufferSize = buffer.Length;
										}
										else
										{
											CopyMoveToBufferResize(ref source, ref target, ref dirOption, ref fileOption, ref buffer, ref processEventArgs);
										}
									}
									// Skip or cancel asked for mid-file discards the partial
									// target.
									if (processEventArgs.SkipCancel != ProcessAction.Continue)
									{
										CopyMoveSkipOrCancel(ref sourceStream, ref hwr00, ref target, ref targetStream, ref processEventArgs);
										goto Finalize;
									}
								}
							}
							if (readBytes > 0) goto CopyLoop;
						}
						#endregion
					}
					finally
					{
						// The source stream and HTTP response are closed here on every exit from
						// the streaming block.
						if (sourceStream != null) sourceStream.Close();
						if (hwr00 != null) hwr00.Close();
					}
				}
				#endregion
			}
			#region catch
			catch (TargetAlreadyExistsException)
			{
				if (!target.IsDirectory)
				{
					if (targetStream != null) targetStream.Close();
				}
				throw;
			}
			catch
			{
				if (!target.IsDirectory)
				{
					if (targetStream != null) targetStream.Close();
					try
					{
						target.Delete();
					}
					catch
					{ }
				}
				throw;
			}
			finally
			{
				if (targetStream != null) targetStream.Close();
			}
			#endregion
		// Timestamps are copied only for files that were streamed; natively moved items keep their
		// own.
		End:
			#region New informacion
			if (source.IsFile && !sourceOpenNoRead)
			{
				// If the bytes read differ from the cached length, the source changed or its cache
				// is stale, so it is refreshed before its times are read.
				if (processEventArgs.CurrentReadPosition != source.Length) source.Refresh();

				if (target.SchemeType == Scheme.File) target.Refresh();

				// Each timestamp copy is best effort, and a failure leaves that one time unchanged
				// without stopping the item.
				if (target.IsCreationTimeSupported && source.IsCreationTimeSupported)
				{
					try
					{
						target.CreationTimeUtc = source.CreationTimeUtc;
					}
					catch
					{ }
				}
				if (target.IsLastWriteTimeSupported && source.IsLastWriteTimeSupported)
				{
					try
					{
						target.LastWriteTimeUtc = source.LastWriteTimeUtc;
					}
					catch
					{ }
				}
				if (target.IsLastAccessTimeSupported && source.IsLastAccessTimeSupported)
				{
					try
					{
						target.LastAccessTimeUtc = source.LastAccessTimeUtc;
					}
					catch
					{ }
				}
			}
			#endregion
		// For a copy, the end of this item is reported here, before its children are copied. A
		// move defers the report to TailFinalize, after the source has been deleted.
		Finalize:
			#region Finalize
			if (!toMove)
			{
				switch (processEventArgs.SkipCancel)
				{
					case ProcessAction.Cancel:
						// A canceled item returns without an event; the outermost caller raises
						// the single Canceled event.
						processEventArgs.CurrentStat = ProcessStat.Canceled;
						return;
					case ProcessAction.Skip:
						processEventArgs.CurrentStat = ProcessStat.Skipped;
						break;
					case ProcessAction.Continue:
						processEventArgs.CurrentStat = ProcessStat.Ended;
						break;
					default:
						throw new InternalErrorException(string.Format("ProcessExceptionOption processEventArgs.SkipCancel '{0}' value unknown", processEventArgs.SkipCancel));
				}
				processEventArgs.DateTimeUtcNow = DateTime.UtcNow;
				if (OnProcessEvent != null)
				{
					try
					{
						// The handler may turn the outcome into Cancel but cannot turn a skip back
						// into Continue, because any other change is undone.
						ProcessAction skipCancel_ = processEventArgs.SkipCancel;
						OnProcessEvent(this, processEventArgs);
						if (processEventArgs.SkipCancel != ProcessAction.Cancel) processEventArgs.SkipCancel = skipCancel_;
					}
					catch (Exception lE)
					{
						throw new OnProcessEventException(lE.Message, lE);
					}
					if (buffer.Length != processEventArgs.BufferSize)
					{
						if (processEventArgs.SkipCancel == ProcessAction.Cancel)
						{
							processEventArgs.BufferSize = buffer.Length;
						}
						else
						{
							ProcessAction skipCancel_ = processEventArgs.SkipCancel;
							CopyMoveToBufferResize(ref source, ref target, ref dirOption, ref fileOption, ref buffer, ref processEventArgs);
							if (processEventArgs.SkipCancel != ProcessAction.Cancel) processEventArgs.SkipCancel = skipCancel_;
						}
					}
				}
			}
			#endregion

			// A directory's children are copied only when it was neither skipped, canceled nor
			// moved natively. Each child is combined under the target with its escaped name.
			if (target.IsDirectory && !sourceOpenNoRead && processEventArgs.SkipCancel == ProcessAction.Continue)
			{
				bool skipAny = false;
				foreach (UriInfo innerUriInfo in source.EnumerateUriInfos())
				{
					if (innerUriInfo.IsDirectory) CopyMove(innerUriInfo, Combine(target, SetAsDirectory(Uri.EscapeDataString(innerUriInfo.Name), target.SchemeType)), ref dirOption, ref fileOption, ref buffer, ref processEventArgs, toMove);
					else CopyMove(innerUriInfo, Combine(target, Uri.EscapeDataString(innerUriInfo.Name)), ref dirOption, ref fileOption, ref buffer, ref processEventArgs, toMove);
					if (processEventArgs.SkipCancel == ProcessAction.Cancel) break;
					// Each child's CopyMove resets SkipCancel, so earlier skips are gathered here.
					// Marking the parent skipped stops a move from deleting a source directory
					// that still holds skipped children.
					skipAny |= processEventArgs.SkipCancel == ProcessAction.Skip;
				}
				if (skipAny && processEventArgs.SkipCancel == ProcessAction.Continue) processEventArgs.SkipCancel = ProcessAction.Skip;
			}

			// By now a moved file has been fully copied and the children of a moved directory
			// removed, so a plain non-recursive Delete is enough.
			if (toMove && !sourceOpenNoRead && processEventArgs.SkipCancel == ProcessAction.Continue)
			{
				for (;;)
				{
					try
					{
						source.Delete();
						break;
					}
					catch (Exception e)
					{
						ProcessExceptionEventArgs processExceptionEventArgs = new ProcessExceptionEventArgs(new DeleteException(source, processEventArgs.CurrentCount, e.Message, e), (ProcessExceptionOption)fileOption);
						if (OnProcessExceptionEvent == null) throw processExceptionEventArgs.Exception;
						try
						{
							OnProcessExceptionEvent(this, processExceptionEventArgs);
						}
						catch (Exception lE)
						{
							throw new OnProcessEventException(lE.Message, lE);
						}
						if (processExceptionEventArgs.Action == ProcessExceptionOption.SkipAll)
						{
							if (target.IsDirectory) dirOption = ProcessOption.SkipAll;
							else fileOption = ProcessOption.SkipAll;
						}
						else if (processExceptionEventArgs.Action == ProcessExceptionOption.OverwriteAll)
						{
							if (target.IsDirectory) dirOption = ProcessOption.OverwriteAll;
							else fileOption = ProcessOption.OverwriteAll;
						}
						switch (processExceptionEventArgs.Action)
						{
							case ProcessExceptionOption.ThrowException:
								throw processExceptionEventArgs.Exception;
							case ProcessExceptionOption.Cancel:
								processEventArgs.SkipCancel = ProcessAction.Cancel;
								goto case ProcessExceptionOption.Skip;
							case ProcessExceptionOption.SkipAll:
								processEventArgs.SkipCancel = ProcessAction.Skip;
								goto case ProcessExceptionOption.Skip;
							case ProcessExceptionOption.Overwrite:
							case ProcessExceptionOption.OverwriteAll:
							case ProcessExceptionOption.SendEvent:
								// Retry answers refresh the source and try the delete again.
								source.Refresh();
								continue;
							case ProcessExceptionOption.Skip:
								goto TailFinalize;
							default:
								throw new InternalErrorException(string.Format("ProcessExceptionOption ProcessExceptionEventArgs.Action '{0}' value unknown", processExceptionEventArgs.Action));
						}
					}
				}
			}
		// For a move, this is where the item's end is reported, after its source has been removed.
		TailFinalize:
			if (toMove)
			{
				#region Finalize
				processEventArgs.CurrentSource = source;
				processEventArgs.CurrentTarget = target;
				switch (processEventArgs.SkipCancel)
				{
					case ProcessAction.Cancel:
						processEventArgs.CurrentStat = ProcessStat.Canceled;
						return;
					case ProcessAction.Skip:
						processEventArgs.CurrentStat = ProcessStat.Skipped;
						break;
					case ProcessAction.Continue:
						processEventArgs.CurrentStat = ProcessStat.Ended;
						break;
					default:
						throw new InternalErrorException(string.Format("ProcessExceptionOption processEventArgs.SkipCancel '{0}' value unknown", processEventArgs.SkipCancel));
				}
				processEventArgs.DateTimeUtcNow = DateTime.UtcNow;
				if (OnProcessEvent != null)
				{
					try
					{
						ProcessAction skipCancel_ = processEventArgs.SkipCancel;
						OnProcessEvent(this, processEventArgs);
						if (processEventArgs.SkipCancel != ProcessAction.Cancel) processEventArgs.SkipCancel = skipCancel_;
					}
					catch (Exception lE)
					{
						throw new OnProcessEventException(lE.Message, lE);
					}
					if (buffer.Length != processEventArgs.BufferSize)
					{
						if (processEventArgs.SkipCancel == ProcessAction.Cancel)
						{
							processEventArgs.BufferSize = buffer.Length;
						}
						else
						{
							ProcessAction skipCancel_ = processEventArgs.SkipCancel;
							CopyMoveToBufferResize(ref source, ref target, ref dirOption, ref fileOption, ref buffer, ref processEventArgs);
							if (processEventArgs.SkipCancel != ProcessAction.Cancel) processEventArgs.SkipCancel = skipCancel_;
						}
					}
				}
				#endregion
			}
		}

		/// <summary>
		/// Decides what to do about an existing target under the given option. It returns -1 to
		/// stop the item (with SkipCancel set), 0 to check existence again, or 1 to overwrite. A
		/// SkipAll or OverwriteAll chosen by the handler is written back through ref option for
		/// later items.
		/// </summary>
		private int CopyMoveTargetExist(ref UriInfo source, ref UriInfo target, ref ProcessOption option, ref ProcessEventArgs processEventArgs)
		{
			ProcessExceptionEventArgs processExceptionEventArgs = new ProcessExceptionEventArgs(new TargetAlreadyExistsException(source, target, processEventArgs.CurrentCount, "Target already exists", null), (ProcessExceptionOption)option);
			switch (option)
			{
				case ProcessOption.ThrowException:
					throw processExceptionEventArgs.Exception;
				case ProcessOption.SkipAll:
					processEventArgs.SkipCancel = ProcessAction.Skip;
					return -1;
				case ProcessOption.OverwriteAll:
					return 1;
				case ProcessOption.SendEvent:
					if (OnProcessExceptionEvent == null) throw processExceptionEventArgs.Exception;
					try
					{
						OnProcessExceptionEvent(this, processExceptionEventArgs);
					}
					catch (Exception e)
					{
						throw new OnProcessEventException(e.Message, e);
					}
					if (processExceptionEventArgs.Action == ProcessExceptionOption.SkipAll) option = ProcessOption.SkipAll;
					else if (processExceptionEventArgs.Action == ProcessExceptionOption.OverwriteAll) option = ProcessOption.OverwriteAll;
					switch (processExceptionEventArgs.Action)
					{
						case ProcessExceptionOption.ThrowException:
							throw processExceptionEventArgs.Exception;
						case ProcessExceptionOption.Cancel:
							processEventArgs.SkipCancel = ProcessAction.Cancel;
							return -1;
						case ProcessExceptionOption.Skip:
						case ProcessExceptionOption.SkipAll:
							processEventArgs.SkipCancel = ProcessAction.Skip;
							return -1;
						case ProcessExceptionOption.Overwrite:
						case ProcessExceptionOption.OverwriteAll:
							return 1;
						case ProcessExceptionOption.SendEvent:
							return 0;
						default:
							throw new InternalErrorException(string.Format("ProcessExceptionOption ProcessExceptionEventArgs.Action '{0}' value unknown", processExceptionEventArgs.Action));
					}
				default:
					throw new InternalErrorException(string.Format("ProcessOption Option '{0}' value unknown", option));
			}
		}

		/// <summary>
		/// The target stream is closed first so that the file is no longer held open when Delete
		/// runs. A failed delete is ignored. The counters roll back so that TotalReadByte excludes
		/// the abandoned file.
		/// </summary>
		private void CopyMoveSkipOrCancel(ref Stream sourceStream, ref HttpWebResponse httpWebResponse, ref UriInfo target, ref Stream targetStream, ref ProcessEventArgs processEventArgs)
		{
			if (targetStream != null)
			{
				targetStream.Close();
				targetStream = null;
			}
			if (sourceStream != null)
			{
				sourceStream.Close();
				sourceStream = null;
			}
			if (httpWebResponse != null)
			{
				httpWebResponse.Close();
				httpWebResponse = null;
			}
			try
			{
				target.Delete();
			}
			catch
			{ }
			processEventArgs.TotalReadByte -= processEventArgs.CurrentReadPosition;
			processEventArgs.CurrentReadPosition = 0L;
			processEventArgs.LastLengthRead = 0L;
		}

		/// <summary>
		/// The new buffer is assigned only when the allocation succeeds, so after a failure the old
		/// buffer stays in use. Every answer except SendEvent restores BufferSize to that old
		/// length; SendEvent tries the same allocation again.
		/// </summary>
		private void CopyMoveToBufferResize(ref UriInfo source, ref UriInfo target, ref ProcessOption dirOption, ref ProcessOption fileOption, ref byte[] buffer, ref ProcessEventArgs processEventArgs)
		{
			for (;;)
			{
				try
				{
					buffer = new byte[processEventArgs.BufferSize];
				}
				catch (Exception e)
				{
					ProcessExceptionEventArgs processExceptionEventArgs;
					if (target.IsDirectory) processExceptionEventArgs = new ProcessExceptionEventArgs(new BufferResizeException(source, target, processEventArgs.CurrentCount, buffer.Length, "Buffer resize exception", e), (ProcessExceptionOption)dirOption, processEventArgs.BufferSize);
					else processExceptionEventArgs = new ProcessExceptionEventArgs(new BufferResizeException(source, target, processEventArgs.CurrentCount, buffer.Length, "Buffer resize exception", e), (ProcessExceptionOption)fileOption, processEventArgs.BufferSize);
					if (OnProcessExceptionEvent == null) throw processExceptionEventArgs.Exception;
					try
					{
						OnProcessExceptionEvent(this, processExceptionEventArgs);
					}
					catch (Exception lE)
					{
						throw new OnProcessEventException(lE.Message, lE);
					}
					if (processExceptionEventArgs.Action == ProcessExceptionOption.SkipAll)
					{
						if (target.IsDirectory) dirOption = ProcessOption.SkipAll;
						else fileOption = ProcessOption.SkipAll;
					}
					else if (processExceptionEventArgs.Action == ProcessExceptionOption.OverwriteAll)
					{
						if (target.IsDirectory) dirOption = ProcessOption.OverwriteAll;
						else fileOption = ProcessOption.OverwriteAll;
					}
					switch (processExceptionEventArgs.Action)
					{
						case ProcessExceptionOption.ThrowException:
							processEventArgs.BufferSize = buffer.Length;
							throw processExceptionEventArgs.Exception;
						case ProcessExceptionOption.Cancel:
							processEventArgs.BufferSize = buffer.Length;
							processEventArgs.SkipCancel = ProcessAction.Cancel;
							break;
						case ProcessExceptionOption.Skip:
						case ProcessExceptionOption.SkipAll:
							processEventArgs.BufferSize = buffer.Length;
							processEventArgs.SkipCancel = ProcessAction.Skip;
							break;
						case ProcessExceptionOption.Overwrite:
						case ProcessExceptionOption.OverwriteAll:
							processEventArgs.BufferSize = buffer.Length;
							break;
						case ProcessExceptionOption.SendEvent:
							continue;
						default:
							throw new OverflowException("ProcessExceptionOption ProcessExceptionEventArgs.Action value unknown");
					}
				}
				break;
			}
		}

		#endregion

		#region Search
		/// <summary>
		/// Each drive string, such as C:\, goes through the string constructor and becomes a
		/// file-scheme directory instance.
		/// </summary>
		public static IEnumerable<UriInfo> GetLogicalDrives()
		{
			return Directory.GetLogicalDrives().Select(drive => new UriInfo(drive));
		}
		/// <summary>
		/// These overloads filter the general enumeration by IsDirectory or IsFile, keeping its
		/// laziness and its error behavior.
		/// </summary>
		public IEnumerable<UriInfo> EnumerateDirectoriesUriInfos()
		{
			return EnumerateUriInfos().Where(ui => ui.IsDirectory);
		}

		public IEnumerable<UriInfo> EnumerateDirectoriesUriInfos(bool recursive, bool deepSearch)
		{
			return EnumerateUriInfos(null, false, recursive, deepSearch).Where(ui => ui.IsDirectory);
		}

		public IEnumerable<UriInfo> EnumerateDirectoriesUriInfos(Regex pattern, bool patternOnFullName)
		{
			return EnumerateUriInfos(pattern, patternOnFullName).Where(ui => ui.IsDirectory);
		}

		public IEnumerable<UriInfo> EnumerateDirectoriesUriInfos(Regex pattern, bool patternOnFullName, bool recursive, bool deepSearch)
		{
			return EnumerateUriInfos(pattern, patternOnFullName, recursive, deepSearch).Where(ui => ui.IsDirectory);
		}

		public IEnumerable<UriInfo> EnumerateFileUriInfos()
		{
			return EnumerateUriInfos().Where(ui => !ui.IsDirectory);
		}

		public IEnumerable<UriInfo> EnumerateFileUriInfos(bool recursive, bool deepSearch)
		{
			return EnumerateUriInfos(null, false, recursive, deepSearch).Where(ui => !ui.IsDirectory);
		}

		public IEnumerable<UriInfo> EnumerateFileUriInfos(Regex pattern, bool patternOnFullName)
		{
			return EnumerateUriInfos(pattern, patternOnFullName).Where(ui => !ui.IsDirectory);
		}

		public IEnumerable<UriInfo> EnumerateFileUriInfos(Regex pattern, bool patternOnFullName, bool recursive, bool deepSearch)
		{
			return EnumerateUriInfos(pattern, patternOnFullName, recursive, deepSearch).Where(ui => !ui.IsDirectory);
		}

		public IEnumerable<UriInfo> EnumerateUriInfos()
		{
			return EnumerateUriInfos(null, false, false, false);
		}

		public IEnumerable<UriInfo> EnumerateUriInfos(bool recursive, bool deepSearch)
		{
			return EnumerateUriInfos(null, false, recursive, deepSearch);
		}

		/// <summary>
		/// Search start in base position
		/// </summary>
		/// <param name="pattern">Regular expression represent the search pattern</param>
		/// <param name="patternOnFullName">Apply the regular expression ON FullName (true) or to Name (false)</param>
		/// <returns>All files that follow the search pattern</returns>
		public IEnumerable<UriInfo> EnumerateUriInfos(Regex pattern, bool patternOnFullName)
		{
			return EnumerateUriInfos(pattern, patternOnFullName, false, false);
		}


		/// <summary>
		/// Search with parameters
		/// </summary>
		/// <param name="pattern">Regular expression represent the search pattern</param>
		/// <param name="patternOnFullName">Apply the regular expression ON FullName (true) or to Name (false)</param>
		/// <param name="recursive">Spread search recursively</param>
		/// <param name="deepSearch">If recursive search if current path is ok first</param>
		public IEnumerable<UriInfo> EnumerateUriInfos(Regex pattern, bool patternOnFullName, bool recursive, bool deepSearch)
		{
			// As an iterator, this method runs none of its checks until the first MoveNext.
			// deepSearch requires recursive. Recursive with deepSearch descends into each
			// directory right after yielding it. Recursive without deepSearch yields all direct
			// children first and then descends into the directories it collected.
			if (IsDisposed) throw new ObjectDisposedException(GetType().Name);
			if (!recursive && deepSearch) throw new ArgumentException();

			#region Recursive search
			if (recursive)
			{
				List<UriInfo> checkDirectory = new List<UriInfo>();

				Exception lte = null;
				List<UriInfo> targetUriInfos = new List<UriInfo>();
				List<UriInfo> httpUriInfos = new List<UriInfo>();
				List<UriInfo> currentUriInfos;
				IEnumerator<FileSystemInfo> enumerator = null;
				UriInfo current = null;

				// Only this instance is listed, so a child equal to the starting directory is not
				// visited twice.
				checkDirectory.Add(this);
				try
				{
					switch (SchemeType)
					{
						case Scheme.File:
							if (IsDirectory)
							{
								enumerator = _dir.EnumerateFileSystemInfos().GetEnumerator();
							}
							else
							{
								enumerator = new List<FileSystemInfo>().GetEnumerator();
							}
							break;
						case Scheme.Http:
							if (IsDirectory)
							{
								// An HTTP directory page is parsed as XML and must have html, body
								// and ul elements, with the links as direct <a> children of the
								// ul. Only the first href of each link is read.
								XDocument xDoc = XDocument.Parse(Load(Encoding.ASCII));
								XNode[] xNodes = (from x in xDoc.Element("html").Element("body").Element("ul").Nodes()
												  where x is XElement && (x as XElement).Name.LocalName.Equals("a", StringComparison.OrdinalIgnoreCase)
												  select x).ToArray();
								foreach (XNode xNode in xNodes)
								{
									foreach (XAttribute xAttribute in (xNode as XElement).Attributes())
									{
										if (!xAttribute.Name.LocalName.Equals("href", StringComparison.OrdinalIgnoreCase)) continue;
										Uri uriSubSub = new Uri(Uri, xAttribute.Value);
										if (string.CompareOrdinal(Uri.AbsoluteUri, uriSubSub.AbsoluteUri) < 0)
										{
											UriInfo uriInfoSubSub = new UriInfo(uriSubSub);
											// Subdirectories are also put into the cache, which
											// the end of this method hands over to descend into
											// them.
											if (uriInfoSubSub.IsDirectory && _enumerateUriInfosHttpCache == null) _enumerateUriInfosHttpCache = new List<UriInfo>();
											if (uriInfoSubSub.IsDirectory) _enumerateUriInfosHttpCache.Add(uriInfoSubSub);
											httpUriInfos.Add(uriInfoSubSub);
										}
										break;
									}
								}
							}
							else
							{
								enumerator = new List<FileSystemInfo>().GetEnumerator();
							}
							break;
						default:
							throw new NotSupportedException(string.Format("Scheme type '{0}' not supported", SchemeType));
					}
				}
				catch (Exception e)
				{
					lte = e;
					enumerator = null;
				}
				// A failure to open the listing is rethrown as SearchPatternException with this
				// instance and the pattern attached.
				if (lte != null)
				{
					SearchPattern searchAlert = new SearchPattern(true, !patternOnFullName, pattern == null ? null : pattern.ToString());
					throw new SearchPatternException(lte.Message, lte, this, searchAlert);
				}

				while (enumerator != null)
				{
					// The HTTP branch leaves enumerator null, so for HTTP this loop is skipped and
					// the collected list is handled after it.
					if ((lte == null && enumerator.MoveNext()) || current != null)
					{
						if (current == null) current = enumerator.Current is DirectoryInfo ? new UriInfo(enumerator.Current as DirectoryInfo) : new UriInfo(enumerator.Current as FileInfo);

						if (current.IsDirectory)
						{
							// A child directory equal to the starting directory is passed over.
							for (int i = 0; i < checkDirectory.Count; i++)
							{
								if (checkDirectory[i].IsEqual(current))
								{
									current = null;
									goto Continue;
								}
							}
						}

						if (pattern == null)
						{
							yield return current;
						}
						else
						{
							if (!patternOnFullName)
							{
								if (pattern.IsMatch(current.Name)) yield return current;
							}
							else
							{
								if (pattern.IsMatch(current.FullName)) yield return current;
							}
						}

						// With deepSearch, recursion happens here, right after the directory
						// itself is yielded; otherwise the directory waits in targetUriInfos.
						if (current.IsDirectory)
						{
							if (deepSearch)
							{
								foreach (UriInfo innerUriInfo in current.EnumerateUriInfos(pattern, patternOnFullName, true, false))
								{
									yield return innerUriInfo;
								}
							}
							else targetUriInfos.Add(current);
						}
					}
					else
					{
						// The direct children are exhausted; now the collected directories are
						// listed. Each nested call uses deepSearch false, so every level again
						// yields its own children before going deeper.
						lte = null;
						if (targetUriInfos.Count <= 0)
						{
							if (enumerator != null) enumerator.Dispose();

							if (_enumerateUriInfosHttpCache == null)
							{
								current = null;
								yield break;
							}
							// The cache is taken over and nulled before descending, so a nested
							// listing starts with an empty cache of its own.
							currentUriInfos = _enumerateUriInfosHttpCache;
							_enumerateUriInfosHttpCache = null;

							foreach (UriInfo innerUriInfo in currentUriInfos.SelectMany(ui => ui.EnumerateUriInfos(pattern, patternOnFullName, true, false)))
							{
								yield return innerUriInfo;
							}
							yield break;
						}
						if (enumerator != null) enumerator.Dispose();
						foreach (UriInfo ui in targetUriInfos)
						{
							if (ui.IsDirectory)
							{
								foreach (UriInfo innerUriInfo in ui.EnumerateUriInfos(pattern, patternOnFullName, true, false))
								{
									yield return innerUriInfo;
								}
							}
						}
						yield break;
					}
				Continue:
					current = null;
				}
				// HTTP links pass through the same pattern test as file entries, on FullName or
				// Name.
				foreach (UriInfo httpUriInfo in httpUriInfos)
				{
					if (pattern == null || pattern.IsMatch(patternOnFullName ? httpUriInfo.FullName : httpUriInfo.Name)) yield return httpUriInfo;
				}
				if (_enumerateUriInfosHttpCache == null)
				{
					if (enumerator != null) enumerator.Dispose();
					current = null;
					yield break;
				}
				currentUriInfos = _enumerateUriInfosHttpCache;
				_enumerateUriInfosHttpCache = null;

				foreach (UriInfo innerUriInfo in currentUriInfos.SelectMany(ui => ui.EnumerateUriInfos(pattern, patternOnFullName, true, false)))
				{
					yield return innerUriInfo;
				}
			}
			#endregion

			#region Normal search
			else
			{
				// Non-recursive: a File directory yields its direct children and a file yields
				// itself, in both cases only if the pattern matches. For Http the same rule
				// applies to the links of the listing page.
				Exception lte = null;
				IEnumerator<FileSystemInfo> enumerator = null;
				switch (SchemeType)
				{
					#region File
					case Scheme.File:
						if (IsDirectory)
						{
							try
							{
								enumerator = _dir.EnumerateFileSystemInfos().GetEnumerator();
							}
							catch (Exception e)
							{
								lte = e;
							}
							if (lte == null)
							{
								while (enumerator.MoveNext())
								{
									UriInfo current = enumerator.Current is DirectoryInfo ? new UriInfo(enumerator.Current as DirectoryInfo) : new UriInfo(enumerator.Current as FileInfo);
									if (pattern == null)
									{
										yield return current;
									}
									else
									{
										if (!patternOnFullName)
										{
											if (pattern.IsMatch(current.Name)) yield return current;
										}
										else
										{
											if (pattern.IsMatch(current.FullName)) yield return current;
										}
									}
								}
								enumerator.Dispose();
							}
							else
							{
								SearchPattern searchAlert = new SearchPattern(true, !patternOnFullName, pattern == null ? null : pattern.ToString());
								throw new SearchPatternException(lte.Message, lte, this, searchAlert);
							}
						}
						else
						{
							if (pattern == null)
							{
								yield return this;
							}
							else
							{
								if (!patternOnFullName)
								{
									if (pattern.IsMatch(Name)) yield return this;
								}
								else
								{
									if (pattern.IsMatch(FullName)) yield return this;
								}
							}
						}
						break;
					#endregion

					#region Http
					case Scheme.Http:
						List<Uri> lUri = new List<Uri>();
						try
						{
							if (IsDirectory)
							{
								XDocument xDoc = XDocument.Parse(Load(Encoding.ASCII));
								XNode[] xNodes = (from x in xDoc.Element("html").Element("body").Element("ul").Nodes()
												  where x is XElement && (x as XElement).Name.LocalName.Equals("a", StringComparison.OrdinalIgnoreCase)
												  select x).ToArray();
								foreach (XNode xNode in xNodes)
								{
									foreach (XAttribute xAttribute in (xNode as XElement).Attributes())
									{
										if (!xAttribute.Name.LocalName.Equals("href", StringComparison.OrdinalIgnoreCase)) continue;
										Uri uriSubSub = new Uri(Uri, xAttribute.Value);
										// Links after this URI are kept and the next attribute is
										// read; the first non-kept href ends the attribute loop
										// for that link.
										if (string.CompareOrdinal(Uri.AbsoluteUri, uriSubSub.AbsoluteUri) < 0)
										{
											lUri.Add(uriSubSub);
											continue;
										}
										break;
									}
								}
							}
						}
						catch (Exception e)
						{
							lte = e;
						}
						if (lte != null)
						{
							SearchPattern searchAlert = new SearchPattern(true, !patternOnFullName, pattern == null ? null : pattern.ToString());
							throw new SearchPatternException(lte.Message, lte, this, searchAlert);
						}
						if (IsDirectory)
						{
							foreach (Uri uriSubSub in lUri)
							{
								UriInfo uriInfoSubSub = new UriInfo(uriSubSub);
								if (uriInfoSubSub.IsDirectory && _enumerateUriInfosHttpCache == null)
								{
									_enumerateUriInfosHttpCache = new List<UriInfo>();
								}
								if (pattern == null)
								{
									yield return uriInfoSubSub;
								}
								else
								{
									if (!patternOnFullName)
									{
										if (pattern.IsMatch(uriInfoSubSub.Name)) yield return uriInfoSubSub;
									}
									else
									{
										if (pattern.IsMatch(uriInfoSubSub.FullName)) yield return uriInfoSubSub;
									}
								}
								// File entries are disposed as soon as the consumer asks for the
								// next item, so a caller has to take what it needs from them
								// before moving on. Directory entries are cached for later
								// descent.
								if (uriInfoSubSub.IsDirectory)
								{
									_enumerateUriInfosHttpCache.Add(uriInfoSubSub);
								}
								else
								{
									uriInfoSubSub.Dispose();
								}
							}
						}
						else
						{
							if (pattern == null)
							{
								yield return this;
							}
							else
							{
								if (!patternOnFullName)
								{
									if (pattern.IsMatch(Name)) yield return this;
								}
								else
								{
									if (pattern.IsMatch(FullName)) yield return this;
								}
							}
						}
						break;
					#endregion
				}
			}
			#endregion
		}
		#endregion

		/// <summary>
		/// Matches Equals, which also looks only at Uri.
		/// </summary>
		public override int GetHashCode()
		{
			return Uri.GetHashCode();
		}

		/// <summary>
		/// Hashes with a single algorithm under ThrowException, so the first open or read error is
		/// thrown.
		/// </summary>
		public byte[] ComputeHach(HashAlgorithm hashAlgorithm)
		{
			if (hashAlgorithm == null) throw new ArgumentNullException();
			ProcessOption fileOption = ProcessOption.ThrowException;
			return ComputeHashs(new HashAlgorithm[] { hashAlgorithm }, ref fileOption)[0];
		}

		public byte[] ComputeHash(HashAlgorithm hashAlgorithm, ref ProcessOption fileOption)
		{
			if (hashAlgorithm == null) throw new ArgumentNullException();
			return ComputeHashs(new HashAlgorithm[] { hashAlgorithm }, ref fileOption)[0];
		}

		public byte[][] ComputeHashs(HashAlgorithm[] hashAlgorithms)
		{
			ProcessOption fileOption = ProcessOption.ThrowException;
			return ComputeHashs(hashAlgorithms, ref fileOption);
		}

		/// <summary>
		/// Goes through Close so the stream also leaves the tracked list, and rolls back the
		/// counters as for a skipped copy.
		/// </summary>
		private void SelfSkipOrCancel(ref Stream sourceStream, ref ProcessEventArgs processEventArgs)
		{
			Close(sourceStream);
			sourceStream = null;
			processEventArgs.TotalReadByte -= processEventArgs.CurrentReadPosition;
			processEventArgs.CurrentReadPosition = 0L;
			processEventArgs.LastLengthRead = 0L;
		}

		/// <summary>
		/// Same retry rules as CopyMoveToBufferResize, with no target to report.
		/// </summary>
		private void SelfOperationToBufferResize(ref ProcessOption fileOption, ref byte[] buffer, ref ProcessEventArgs processEventArgs)
		{
			for (;;)
			{
				try
				{
					buffer = new byte[processEventArgs.BufferSize];
				}
				catch (Exception e)
				{
					ProcessExceptionEventArgs processExceptionEventArgs = new ProcessExceptionEventArgs(new BufferResizeException(this, null, processEventArgs.CurrentCount, buffer.Length, "Buffer resize exception", e), (ProcessExceptionOption)fileOption, processEventArgs.BufferSize);
					if (OnProcessExceptionEvent == null) throw processExceptionEventArgs.Exception;
					try
					{
						OnProcessExceptionEvent(this, processExceptionEventArgs);
					}
					catch (Exception lE)
					{
						throw new OnProcessEventException(lE.Message, lE);
					}
					if (processExceptionEventArgs.Action == ProcessExceptionOption.SkipAll) fileOption = ProcessOption.SkipAll;
					else if (processExceptionEventArgs.Action == ProcessExceptionOption.OverwriteAll) fileOption = ProcessOption.OverwriteAll;
					switch (processExceptionEventArgs.Action)
					{
						case ProcessExceptionOption.ThrowException:
							processEventArgs.BufferSize = buffer.Length;
							throw processExceptionEventArgs.Exception;
						case ProcessExceptionOption.Cancel:
							processEventArgs.BufferSize = buffer.Length;
							processEventArgs.SkipCancel = ProcessAction.Cancel;
							break;
						case ProcessExceptionOption.Skip:
						case ProcessExceptionOption.SkipAll:
							processEventArgs.BufferSize = buffer.Length;
							processEventArgs.SkipCancel = ProcessAction.Skip;
							break;
						case ProcessExceptionOption.Overwrite:
						case ProcessExceptionOption.OverwriteAll:
							processEventArgs.BufferSize = buffer.Length;
							break;
						case ProcessExceptionOption.SendEvent:
							continue;
						default:
							throw new OverflowException("ProcessExceptionOption ProcessExceptionEventArgs.Action value unknown");
					}
				}
				break;
			}
		}

		public byte[][] ComputeHashs(HashAlgorithm[] hashAlgorithms, ref ProcessOption fileOption)
		{
			// Reads the file once and feeds each chunk to every algorithm, so several digests come
			// from a single pass. Any skip or cancel ends the whole run, which then returns one
			// null entry per algorithm.
			if (hashAlgorithms == null || hashAlgorithms.Length == 0) throw new ArgumentNullException();
			if (IsDisposed) throw new ObjectDisposedException(GetType().Name);
			if (IsDirectory) throw new NotSupportedException("Can not open a directory like a file.");

			ProcessEventArgs processEventArgs = new ProcessEventArgs
			{
				CurrentCount = 0L,
				CurrentStat = ProcessStat.Start,
				CurrentSource = this,
				CurrentTarget = null,
				CurrentReadPosition = 0L,
				ProcessStartDateTimeUtc = DateTime.UtcNow,
				DateTimeUtcNow = DateTime.UtcNow,
				DelayNextEvent = new TimeSpan(DelayToEvent),
				BufferSize = BufferSize,
				SkipCancel = ProcessAction.Continue
			};
			byte[][] hach = new byte[hashAlgorithms.Length][];
			byte[] buffer = new byte[processEventArgs.BufferSize];
			try
			{
				// The start event is raised without throttling, and it may resize the buffer or
				// stop the run before the file is opened.
				if (OnProcessEvent != null)
				{
					try
					{
						OnProcessEvent(this, processEventArgs);
					}
					catch (Exception lE)
					{
						throw new OnProcessEventException(lE.Message, lE);
					}
					if (buffer.Length != processEventArgs.BufferSize)
					{
						if (processEventArgs.SkipCancel == ProcessAction.Cancel)
						{
							processEventArgs.BufferSize = buffer.Length;
						}
						else
						{
							SelfOperationToBufferResize(ref fileOption, ref buffer, ref processEventArgs);
						}
					}
					if (processEventArgs.SkipCancel != ProcessAction.Continue) goto End;
				}

				Stream sourceStream = null;
				try
				{
				// Retry point for opening the file. Each algorithm is re-initialized so a retried
				// open starts every digest from scratch.
				You:
					foreach (HashAlgorithm h in hashAlgorithms)
					{
						h.Initialize();
					}
					if (sourceStream != null)
					{
						Close(sourceStream);
						sourceStream = null;
					}

					try
					{
						sourceStream = OpenRead();
					}
					catch (Exception e)
					{
						if (sourceStream != null)
						{
							Close(sourceStream);
							sourceStream = null;
						}
						ProcessExceptionEventArgs processExceptionEventArgs = new ProcessExceptionEventArgs(new SourceFileOpenReadException(this, null, processEventArgs.CurrentCount, e.Message, e), (ProcessExceptionOption)fileOption);
						if (OnProcessExceptionEvent == null) throw processExceptionEventArgs.Exception;
						try
						{
							OnProcessExceptionEvent(this, processExceptionEventArgs);
						}
						catch (Exception lE)
						{
							throw new OnProcessEventException(lE.Message, lE);
						}
						if (processExceptionEventArgs.Action == ProcessExceptionOption.SkipAll) fileOption = ProcessOption.SkipAll;
						else if (processExceptionEventArgs.Action == ProcessExceptionOption.OverwriteAll) fileOption = ProcessOption.OverwriteAll;
						switch (processExceptionEventArgs.Action)
						{
							case ProcessExceptionOption.ThrowException:
								throw processExceptionEventArgs.Exception;
							case ProcessExceptionOption.Cancel:
							case ProcessExceptionOption.Skip:
							case ProcessExceptionOption.SkipAll:
								// Cancel, Skip and SkipAll all stop hashing, since there is no
								// further item to move on to.
								processEventArgs.SkipCancel = ProcessAction.Cancel;
								goto End;
							case ProcessExceptionOption.Overwrite:
							case ProcessExceptionOption.OverwriteAll:
							case ProcessExceptionOption.SendEvent:
								goto You;
							default:
								throw new OverflowException("ProcessExceptionOption ProcessExceptionEventArgs.Action value unknown");
						}
					}
				Read:
					int readBytes;
					try
					{
						readBytes = sourceStream.Read(buffer, 0, buffer.Length);
					}
					catch (Exception e)
					{
						ProcessExceptionEventArgs processExceptionEventArgs = new ProcessExceptionEventArgs(new SourceReadStreamException(this, null, processEventArgs.CurrentCount, e.Message, e), (ProcessExceptionOption)fileOption);
						if (OnProcessExceptionEvent == null) throw processExceptionEventArgs.Exception;
						try
						{
							OnProcessExceptionEvent(this, processExceptionEventArgs);
						}
						catch (Exception lE)
						{
							throw new OnProcessEventException(lE.Message, lE);
						}
						if (processExceptionEventArgs.Action == ProcessExceptionOption.SkipAll) fileOption = ProcessOption.SkipAll;
						else if (processExceptionEventArgs.Action == ProcessExceptionOption.OverwriteAll) fileOption = ProcessOption.OverwriteAll;
						switch (processExceptionEventArgs.Action)
						{
							case ProcessExceptionOption.ThrowException:
								throw processExceptionEventArgs.Exception;
							case ProcessExceptionOption.Cancel:
							case ProcessExceptionOption.Skip:
							case ProcessExceptionOption.SkipAll:
								SelfSkipOrCancel(ref sourceStream, ref processEventArgs);
								processEventArgs.SkipCancel = ProcessAction.Cancel;
								goto End;
							case ProcessExceptionOption.Overwrite:
							case ProcessExceptionOption.OverwriteAll:
							case ProcessExceptionOption.SendEvent:
								goto Read;
							default:
								throw new OverflowException("ProcessExceptionOption ProcessExceptionEventArgs.Action value unknown");
						}
					}
					if (readBytes > 0)
					{
						foreach (HashAlgorithm h in hashAlgorithms)
						{
							// The output arguments point back at the input buffer, so nothing else
							// is written; only the running hash state changes.
							h.TransformBlock(buffer, 0, readBytes, buffer, 0);
						}
						processEventArgs.CurrentReadPosition += readBytes;
						processEventArgs.TotalReadByte += readBytes;
						processEventArgs.LastLengthRead += readBytes;
						if (OnProcessEvent != null)
						{
							DateTime now = DateTime.UtcNow;
							if (now >= processEventArgs.DateTimeUtcNow + processEventArgs.DelayNextEvent)
							{
								processEventArgs.DateTimeUtcNow = now;
								try
								{
									OnProcessEvent(this, processEventArgs);
								}
								catch (Exception lE)
								{
									throw new OnProcessEventException(lE.Message, lE);
								}
								processEventArgs.LastLengthRead = 0L;
								if (buffer.Length != processEventArgs.BufferSize)
								{
									if (processEventArgs.SkipCancel == ProcessAction.Cancel)
									{
										processEventArgs.BufferSize = buffer.Length;
									}
									else
									{
										SelfOperationToBufferResize(ref fileOption, ref buffer, ref processEventArgs);
									}
								}
								if (processEventArgs.SkipCancel != ProcessAction.Continue)
								{
									SelfSkipOrCancel(ref sourceStream, ref processEventArgs);
									goto End;
								}
							}
						}
						if (readBytes > 0) goto Read;
					}
					Close(sourceStream);
					sourceStream = null;
					// A zero-length final block finishes each digest, and Hash is read only
					// afterwards.
					foreach (HashAlgorithm h in hashAlgorithms)
					{
						h.TransformFinalBlock(buffer, 0, 0);
					}
					for (int i = 0; i < hashAlgorithms.Length; i++)
					{
						hach[i] = hashAlgorithms[i].Hash;
					}
				}
				catch
				{
					// Any error closes the stream and rolls the counters back before it is
					// rethrown.
					SelfSkipOrCancel(ref sourceStream, ref processEventArgs);
					throw;
				}
				finally
				{
					if (sourceStream != null) Close(sourceStream);
				}
			End:
				switch (processEventArgs.SkipCancel)
				{
					case ProcessAction.Cancel:
					case ProcessAction.Skip:
						// A skip is reported as Canceled here, since a single-file run has nothing
						// left to go on with.
						processEventArgs.CurrentStat = ProcessStat.Canceled;
						break;
					case ProcessAction.Continue:
						processEventArgs.CurrentStat = ProcessStat.Ended;
						break;
					default:
						throw new OverflowException("ProcessExceptionOption ProcessExceptionEventArgs.Action value unknown");
				}
				processEventArgs.DateTimeUtcNow = DateTime.UtcNow;
				if (OnProcessEvent != null)
				{
					try
					{
						OnProcessEvent(this, processEventArgs);
					}
					catch (Exception lE)
					{
						throw new OnProcessEventException(lE.Message, lE);
					}
					if (buffer.Length != processEventArgs.BufferSize)
					{
						if (processEventArgs.SkipCancel == ProcessAction.Cancel)
						{
							processEventArgs.BufferSize = buffer.Length;
						}
						else
						{
							SelfOperationToBufferResize(ref fileOption, ref buffer, ref processEventArgs);
						}
					}
				}
			}
			catch (Exception e)
			{
				if (OnProcessEvent != null && !(e is OnProcessEventException))
				{
					processEventArgs.CurrentStat = ProcessStat.Interrupted;
					processEventArgs.DateTimeUtcNow = DateTime.UtcNow;
					try
					{
						OnProcessEvent(this, processEventArgs);
					}
					catch (Exception lE)
					{
						throw new OnProcessEventException(lE.Message, lE);
					}
				}
				throw;
			}
			return hach;
		}

		#region private method
		/// <summary>
		/// A 404 caches the resource as absent. Any other HTTP error is rethrown and leaves the
		/// cache unknown, so the next access tries again.
		/// </summary>
		private void HttpGetResponseInfo()
		{
			if (IsDisposed) throw new ObjectDisposedException(GetType().Name);
			HttpWebResponse hwr = null;
			try
			{
				hwr = CopyHttpWebRequest(_httpWebRequestOriginal).GetResponse() as HttpWebResponse;
				HttpGetResponseInfo(hwr);
			}
			catch (WebException e)
			{
				if (e.Response != null)
				{
					if (((HttpWebResponse)e.Response).StatusCode == HttpStatusCode.NotFound)
					{
						_exists = false;
						_lastWriteTime = null;
						_lastWriteTimeUtc = null;
						_length = null;
					}
					else
					{
						throw;
					}
				}
				else
				{
					throw;
				}
			}
			finally
			{
				if (hwr != null) hwr.Close();
			}
		}

		private void HttpGetResponseInfo(HttpWebResponse httpWebResponse)
		{
			if (IsDisposed) throw new ObjectDisposedException(GetType().Name);
			if (IsDirectory)
			{
				// A directory listing page has no meaningful modification time, so the default
				// DateTime is stored.
				_lastWriteTime = new DateTime();
				_lastWriteTimeUtc = new DateTime();

			}
			else
			{
				_lastWriteTime = httpWebResponse.LastModified;
				// HttpWebResponse.LastModified is local time, and DateTimeOffset converts it to
				// UTC using the machine's offset.
				_lastWriteTimeUtc = new DateTimeOffset(httpWebResponse.LastModified).UtcDateTime;
			}
			_length = httpWebResponse.ContentLength;
			_exists = true;
		}
        #endregion
		/// <summary>
		/// Looks the stream up in the index-aligned lists. A stream not handed out by OpenRead
		/// gives null, and a non-Http instance throws.
		/// </summary>
		public HttpWebRequest GetHttpWebRequest(Stream stream)
		{
			if (IsDisposed) throw new ObjectDisposedException(GetType().Name);
			if (SchemeType == Scheme.Http)
			{
				int i = _streams.IndexOf(stream);
				if (i < 0) return null;
				return _httpWebRequests[i];
			}
			throw new Exception("Only schema type Http can return HttpWebRequest");
		}

		public HttpWebResponse GetHttpWebResponse(Stream stream)
		{
			if (IsDisposed) throw new ObjectDisposedException(GetType().Name);
			if (SchemeType == Scheme.Http)
			{
				int i = _streams.IndexOf(stream);
				if (i < 0) return null;
				return _httpWebResponses[i];
			}
			throw new Exception("Only schema type Http can return HttpWebRequest");
		}

		/// <summary>
		/// Builds a new request for the same URI and copies its settings one by one, so the
		/// template can be sent any number of times.
		/// </summary>
		private static HttpWebRequest CopyHttpWebRequest(HttpWebRequest httpWebRequest)
		{
			HttpWebRequest result = WebRequest.Create(httpWebRequest.RequestUri) as HttpWebRequest;
			result.Accept = httpWebRequest.Accept;
			result.AllowAutoRedirect = httpWebRequest.AllowAutoRedirect;
			result.AllowWriteStreamBuffering = httpWebRequest.AllowWriteStreamBuffering;
			result.AuthenticationLevel = httpWebRequest.AuthenticationLevel;
			result.AutomaticDecompression = httpWebRequest.AutomaticDecompression;
			result.CachePolicy = httpWebRequest.CachePolicy;
			result.ClientCertificates = httpWebRequest.ClientCertificates;
			result.Connection = httpWebRequest.Connection;
			result.ConnectionGroupName = httpWebRequest.ConnectionGroupName;
			// ContentLength defaults to -1 and its setter rejects negative values, so it is copied
			// only when set.
			if (httpWebRequest.ContentLength >= 0L) result.ContentLength = httpWebRequest.ContentLength;
			result.ContentType = httpWebRequest.ContentType;
			result.ContinueDelegate = httpWebRequest.ContinueDelegate;
			result.CookieContainer = httpWebRequest.CookieContainer;
			result.Credentials = httpWebRequest.Credentials;
			result.Date = httpWebRequest.Date;
			result.Expect = httpWebRequest.Expect;
			result.Headers = httpWebRequest.Headers;
			result.Host = httpWebRequest.Host;
			result.IfModifiedSince = httpWebRequest.IfModifiedSince;
			result.ImpersonationLevel = httpWebRequest.ImpersonationLevel;
			result.KeepAlive = httpWebRequest.KeepAlive;
			result.MaximumAutomaticRedirections = httpWebRequest.MaximumAutomaticRedirections;
			result.MaximumResponseHeadersLength = httpWebRequest.MaximumResponseHeadersLength;
			result.MediaType = httpWebRequest.MediaType;
			result.Method = httpWebRequest.Method;
			result.Pipelined = httpWebRequest.Pipelined;
			result.PreAuthenticate = httpWebRequest.PreAuthenticate;
			result.ProtocolVersion = httpWebRequest.ProtocolVersion;
			result.Proxy = httpWebRequest.Proxy;
			result.ReadWriteTimeout = httpWebRequest.ReadWriteTimeout;
			result.Referer = httpWebRequest.Referer;
			result.SendChunked = httpWebRequest.SendChunked;
			result.Timeout = httpWebRequest.Timeout;
			result.TransferEncoding = httpWebRequest.TransferEncoding;
			result.UnsafeAuthenticatedConnectionSharing = httpWebRequest.UnsafeAuthenticatedConnectionSharing;
			result.UseDefaultCredentials = httpWebRequest.UseDefaultCredentials;
			result.UserAgent = httpWebRequest.UserAgent;
			return result;
		}

		/// <summary>
		/// Adds a trailing separator when there is none: 'C:\a' becomes a DirectoryInfo for
		/// 'C:\a\'.
		/// </summary>
		public static DirectoryInfo SetAsDirectory(FileSystemInfo fileSystemInfo)
		{
			if (string.IsNullOrEmpty(fileSystemInfo.FullName)) throw new ArgumentException();
			char cText = fileSystemInfo.FullName[fileSystemInfo.FullName.Length - 1];
			if (cText == Path.DirectorySeparatorChar || cText == Path.AltDirectorySeparatorChar)
			{
				return (fileSystemInfo as DirectoryInfo) ?? new DirectoryInfo(fileSystemInfo.FullName);
			}
			return new DirectoryInfo(fileSystemInfo.FullName + Path.DirectorySeparatorChar);
		}

		/// <summary>
		/// Inserts the scheme's separator before any query or fragment: for Http, 'b?x=1' becomes
		/// 'b/?x=1'. CopyMove escapes names first, so a literal '?' in a name arrives as %3F and is
		/// not taken for a query.
		/// </summary>
		public static string SetAsDirectory(string pathUri, Scheme scheme)
		{
			if (string.IsNullOrEmpty(pathUri)) throw new ArgumentNullException();
			int sq = pathUri.IndexOfAny(_charToQuery);
			if (sq == 0) throw new ArgumentException();
			if (sq < 0) sq = pathUri.Length;
			char cText = pathUri[sq - 1];
			if (cText == Path.DirectorySeparatorChar || cText == Path.AltDirectorySeparatorChar)
			{
				return pathUri;
			}
			return string.Format("{0}{1}{2}", pathUri.Substring(0, sq), GetDirectorySeparatorChar(scheme)[0], pathUri.Substring(sq));
		}

		public static Uri SetAsDirectory(Uri uri)
		{
			// Works on OriginalString, so the caller's spelling is kept apart from the added
			// separator.
			if (uri.Scheme == "file") return new Uri(SetAsDirectory(uri.OriginalString, Scheme.File));
			return new Uri(SetAsDirectory(uri.OriginalString, Scheme.Http));
		}

		public static UriInfo SetAsDirectory(UriInfo uriInfo)
		{
			return uriInfo.IsDirectory ? uriInfo : new UriInfo(SetAsDirectory(uriInfo.Uri));
		}

		/// <summary>
		/// Strips exactly one trailing separator: 'C:\a\' gives 'C:\a'.
		/// </summary>
		public static FileInfo SetAsFile(FileSystemInfo fileSystemInfo)
		{
			if (string.IsNullOrEmpty(fileSystemInfo.FullName)) throw new ArgumentException();
			char cText = fileSystemInfo.FullName[fileSystemInfo.FullName.Length - 1];
			if (cText == Path.DirectorySeparatorChar || cText == Path.AltDirectorySeparatorChar)
			{
				return new FileInfo(fileSystemInfo.FullName.Substring(0, fileSystemInfo.FullName.Length - 1));
			}
			return (fileSystemInfo as FileInfo) ?? new FileInfo(fileSystemInfo.FullName);
		}

		public static string SetAsFile(string pathUri)
		{
			if (string.IsNullOrEmpty(pathUri)) throw new ArgumentNullException();
			int sq = pathUri.IndexOfAny(_charToQuery);
			if (sq == 0) throw new ArgumentException();
			if (sq < 0) sq = pathUri.Length;
			char cText = pathUri[sq - 1];
			if (cText == Path.DirectorySeparatorChar || cText == Path.AltDirectorySeparatorChar)
			{
                return string.Format("{0}{1}", pathUri.Substring(0, sq - 1), pathUri.Substring(sq));
			}
			return pathUri;
		}

		public static Uri SetAsFile(Uri uri)
		{
			return new Uri(SetAsFile(uri.OriginalString));
		}

		public static UriInfo SetAsFile(UriInfo uriInfo)
		{
			return uriInfo.IsFile ? uriInfo : new UriInfo(SetAsFile(uriInfo.Uri));
		}

		/// <summary>
		/// Http uses only '/'. For files it returns both platform separators, such as '\' and '/'
		/// on Windows, or just one where the two are the same.
		/// </summary>
		public static char[] GetDirectorySeparatorChar(Scheme scheme)
		{
			if (scheme == Scheme.Http) return new[] { '/' };
			if (Path.DirectorySeparatorChar == Path.AltDirectorySeparatorChar) return new[] { Path.DirectorySeparatorChar };
			return new[] { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar };
		}

		/// <summary>
		/// A single URI is returned unchanged, and mixed schemes give null before any path is
		/// compared.
		/// </summary>
		public static UriInfo GetCommonParentPath(params UriInfo[] uris)
		{
			if (uris == null) throw new ArgumentNullException();
			if (uris.Length == 0) return null;
			if (uris.Length == 1) return uris[0];

			Scheme scheme = uris[0].SchemeType;
			if (uris.Skip(1).Any(u => u.SchemeType != scheme)) return null;

			Uri uri = GetCommonParentPath(uris.Select(u => u.Uri).ToArray());
			return uri == null ? null : new UriInfo(uri);
		}

		public static Uri GetCommonParentPath(params Uri[] uris)
		{
			if (uris == null) throw new ArgumentNullException();
			if (uris.Any(u => !u.IsAbsoluteUri)) throw new ArgumentException();
			if (uris.Length == 0) return null;
			if (uris.Length == 1) return uris[0];

			int commonPath = uris[0].AbsoluteUri.Length - uris[0].AbsolutePath.Length;
			string tmpString = uris[0].AbsoluteUri.Substring(0, commonPath);
			if (uris.Skip(1).Any(u => u.AbsoluteUri.Substring(0, u.AbsoluteUri.Length - u.AbsolutePath.Length) != tmpString)) return null;
			if (tmpString.Skip(commonPath - 3).All(c => c == '/' || c == '\\')) tmpString = tmpString.Substring(0, commonPath - 1);

			StringBuilder value = new StringBuilder();
			value.Append(tmpString);
			for (int i = 0;; i++)
			{
				// The loop stops at the first missing or differing segment, so identical URIs give
				// back the full path.
				if (uris.Any(u => u.Segments.Length <= i)) return new Uri(value.ToString());
				tmpString = uris[0].Segments[i];
				if (uris.Skip(1).Any(u => u.Segments[i] != tmpString)) return new Uri(value.ToString());
				value.Append(tmpString);
			}
		}

		#region FileSystemWatcher Control
		/// <summary>
		/// The watcher exists only while some Watcher event has a handler, so enabling this alone
		/// watches nothing until a handler is added.
		/// </summary>
		public bool WatcherEnableRaisingEvents
		{
			get
			{
				return _watcherEnableRaisingEvents;
			}
			set
			{
				if (IsDisposed) throw new ObjectDisposedException(GetType().Name);
				if (_watcher != null) _watcher.EnableRaisingEvents = value;
				_watcherEnableRaisingEvents = value;
			}
		}

		public string WatcherFilter
		{
			get
			{
				// A file instance reports its own Name as the filter and refuses to set another.
				return IsFile ? Name : _watcherFilter;
			}
			set
			{
				if (IsDisposed) throw new ObjectDisposedException(GetType().Name);
				if (IsFile) throw new NotSupportedException();
				if (_watcher != null) _watcher.Filter = value;
				_watcherFilter = value;
			}
		}

		public bool WatcherIncludeSubdirectories
		{
			get
			{
				return _watcherIncludeSubdirectories;
			}
			set
			{
				if (IsDisposed) throw new ObjectDisposedException(GetType().Name);
				if (IsFile) throw new NotSupportedException();
				if (_watcher != null) _watcher.IncludeSubdirectories = value;
				_watcherIncludeSubdirectories = value;
			}
		}

		public int WatcherInternalBufferSize
		{
			get
			{
				return _watcherInternalBufferSize;
			}
			set
			{
				if (IsDisposed) throw new ObjectDisposedException(GetType().Name);
				if (_watcher != null) _watcher.InternalBufferSize = value;
				_watcherInternalBufferSize = value;
			}
		}

		public NotifyFilters WatcherNotifyFilter
		{
			get
			{
				return _watcherNotifyFilter;
			}
			set
			{
				if (IsDisposed) throw new ObjectDisposedException(GetType().Name);
				if (_watcher != null) _watcher.NotifyFilter = value;
				_watcherNotifyFilter = value;
			}
		}

		/// <summary>
		/// Adding the same delegate twice is ignored. The first handler of this event creates the
		/// watcher if needed, with the stored settings, and attaches the forwarder. Removing the
		/// last handler detaches it, and once all five lists are empty the watcher is disposed
		/// while the settings stay in their fields.
		/// </summary>
		public event FileSystemEventHandler WatcherChanged
		{
			add
			{
				if (IsDisposed) throw new ObjectDisposedException(GetType().Name);
				if (IsFile) throw new NotSupportedException();
				if (_lWatcherChanged.Contains(value)) return;
				if (_lWatcherChanged.Count == 0)
				{
					if (_watcher == null)
					{
						_watcher = new FileSystemWatcher(FullName)
						{
							EnableRaisingEvents = WatcherEnableRaisingEvents,
							Filter = WatcherFilter,
							IncludeSubdirectories = WatcherIncludeSubdirectories,
							InternalBufferSize = WatcherInternalBufferSize,
							NotifyFilter = WatcherNotifyFilter
						};
					}
					_watcher.Changed += OnWatcherChange;
				}
				_lWatcherChanged.Add(value);
			}
			remove
			{
				int i = _lWatcherChanged.IndexOf(value);
				if (i < 0) return;
				_lWatcherChanged.RemoveAt(i);
				if (_lWatcherChanged.Count == 0)
				{
					_watcher.Changed -= OnWatcherChange;
					if (_lWatcherChanged.Count == 0 &&
						_lWatcherCreated.Count == 0 &&
						_lWatcherDeleted.Count == 0 &&
						_lWatcherError.Count == 0 &&
						_lWatcherRenamed.Count == 0)
					{
						_watcher.EnableRaisingEvents = false;
						_watcher.Dispose();
						_watcher = null;
					}
				}
			}
		}
		private void OnWatcherChange(object source, FileSystemEventArgs e)
		{
			// A snapshot is taken so that a handler may unsubscribe during dispatch; the sender
			// passed on is this UriInfo, not the watcher.
			foreach (FileSystemEventHandler i in _lWatcherChanged.ToArray())
			{
				i(this, e);
			}
		}

		/// <summary>
		/// Same lifecycle as WatcherChanged, for creation events.
		/// </summary>
		public event FileSystemEventHandler WatcherCreated
		{
			add
			{
				if (IsDisposed) throw new ObjectDisposedException(GetType().Name);
				if (IsFile) throw new NotSupportedException();
				if (_lWatcherCreated.Contains(value)) return;
				if (_lWatcherCreated.Count == 0)
				{
					if (_watcher == null)
					{
						_watcher = new FileSystemWatcher(FullName)
						{
							EnableRaisingEvents = WatcherEnableRaisingEvents,
							Filter = WatcherFilter,
							IncludeSubdirectories = WatcherIncludeSubdirectories,
							InternalBufferSize = WatcherInternalBufferSize,
							NotifyFilter = WatcherNotifyFilter
						};
					}
					_watcher.Created += OnWatcherCreated;
				}
				_lWatcherCreated.Add(value);
			}
			remove
			{
				int i = _lWatcherCreated.IndexOf(value);
				if (i < 0) return;
				_lWatcherCreated.RemoveAt(i);
				if (_lWatcherCreated.Count == 0)
				{
					_watcher.Created -= OnWatcherCreated;
					if (_lWatcherChanged.Count == 0 &&
						_lWatcherCreated.Count == 0 &&
						_lWatcherDeleted.Count == 0 &&
						_lWatcherError.Count == 0 &&
						_lWatcherRenamed.Count == 0)
					{
						_watcher.EnableRaisingEvents = false;
						_watcher.Dispose();
						_watcher = null;
					}
				}
			}
		}
		private void OnWatcherCreated(object source, FileSystemEventArgs e)
		{
			foreach (FileSystemEventHandler i in _lWatcherCreated.ToArray())
			{
				i(this, e);
			}
		}

		/// <summary>
		/// Same lifecycle as WatcherChanged, for deletion events.
		/// </summary>
		public event FileSystemEventHandler WatcherDeleted
		{
			add
			{
				if (IsDisposed) throw new ObjectDisposedException(GetType().Name);
				if (IsFile) throw new NotSupportedException();
				if (_lWatcherDeleted.Contains(value)) return;
				if (_lWatcherDeleted.Count == 0)
				{
					if (_watcher == null)
					{
						_watcher = new FileSystemWatcher(FullName)
						{
							EnableRaisingEvents = WatcherEnableRaisingEvents,
							Filter = WatcherFilter,
							IncludeSubdirectories = WatcherIncludeSubdirectories,
							InternalBufferSize = WatcherInternalBufferSize,
							NotifyFilter = WatcherNotifyFilter
						};
					}
					_watcher.Deleted += OnWatcherDeleted;
				}
				_lWatcherDeleted.Add(value);
			}
			remove
			{
				int i = _lWatcherDeleted.IndexOf(value);
				if (i < 0) return;
				_lWatcherDeleted.RemoveAt(i);
				if (_lWatcherDeleted.Count == 0)
				{
					_watcher.Deleted -= OnWatcherDeleted;
					if (_lWatcherChanged.Count == 0 &&
						_lWatcherCreated.Count == 0 &&
						_lWatcherDeleted.Count == 0 &&
						_lWatcherError.Count == 0 &&
						_lWatcherRenamed.Count == 0)
					{
						_watcher.EnableRaisingEvents = false;
						_watcher.Dispose();
						_watcher = null;
					}
				}
			}
		}
		private void OnWatcherDeleted(object source, FileSystemEventArgs e)
		{
			foreach (FileSystemEventHandler i in _lWatcherDeleted.ToArray())
			{
				i(this, e);
			}
		}

		/// <summary>
		/// Unlike the other watcher events, this one has no file-instance check, so it can be added
		/// on a file instance too.
		/// </summary>
		public event ErrorEventHandler WatcherError
		{
			add
			{
				if (IsDisposed) throw new ObjectDisposedException(GetType().Name);
				if (_lWatcherError.Contains(value)) return;
				if (_lWatcherError.Count == 0)
				{
					if (_watcher == null)
					{
						_watcher = new FileSystemWatcher(FullName)
						{
							EnableRaisingEvents = WatcherEnableRaisingEvents,
							Filter = WatcherFilter,
							IncludeSubdirectories = WatcherIncludeSubdirectories,
							InternalBufferSize = WatcherInternalBufferSize,
							NotifyFilter = WatcherNotifyFilter
						};
					}
					_watcher.Error += OnWatcherError;
				}
				_lWatcherError.Add(value);
			}
			remove
			{
				int i = _lWatcherError.IndexOf(value);
				if (i < 0) return;
				_lWatcherError.RemoveAt(i);
				if (_lWatcherError.Count == 0)
				{
					_watcher.Error -= OnWatcherError;
					if (_lWatcherChanged.Count == 0 &&
						_lWatcherCreated.Count == 0 &&
						_lWatcherDeleted.Count == 0 &&
						_lWatcherError.Count == 0 &&
						_lWatcherRenamed.Count == 0)
					{
						_watcher.EnableRaisingEvents = false;
						_watcher.Dispose();
						_watcher = null;
					}
				}
			}
		}
		private void OnWatcherError(object source, ErrorEventArgs e)
		{
			foreach (ErrorEventHandler i in _lWatcherError.ToArray())
			{
				i(this, e);
			}
		}

		/// <summary>
		/// Same lifecycle as WatcherChanged. The RenamedEventArgs carry both the old and the new
		/// name.
		/// </summary>
		public event RenamedEventHandler WatcherRenamed
		{
			add
			{
				if (IsDisposed) throw new ObjectDisposedException(GetType().Name);
				if (IsFile) throw new NotSupportedException();
				if (_lWatcherRenamed.Contains(value)) return;
				if (_lWatcherRenamed.Count == 0)
				{
					if (_watcher == null)
					{
						_watcher = new FileSystemWatcher(FullName)
						{
							EnableRaisingEvents = WatcherEnableRaisingEvents,
							Filter = WatcherFilter,
							IncludeSubdirectories = WatcherIncludeSubdirectories,
							InternalBufferSize = WatcherInternalBufferSize,
							NotifyFilter = WatcherNotifyFilter
						};
					}
					_watcher.Renamed += OnWatcherRenamed;
				}
				_lWatcherRenamed.Add(value);
			}
			remove
			{
				int i = _lWatcherRenamed.IndexOf(value);
				if (i < 0) return;
				_lWatcherRenamed.RemoveAt(i);
				if (_lWatcherRenamed.Count == 0)
				{
					_watcher.Renamed -= OnWatcherRenamed;
					if (_lWatcherChanged.Count == 0 &&
						_lWatcherCreated.Count == 0 &&
						_lWatcherDeleted.Count == 0 &&
						_lWatcherError.Count == 0 &&
						_lWatcherRenamed.Count == 0)
					{
						_watcher.EnableRaisingEvents = false;
						_watcher.Dispose();
						_watcher = null;
					}
				}
			}
		}
		private void OnWatcherRenamed(object source, RenamedEventArgs e)
		{
			foreach (RenamedEventHandler i in _lWatcherRenamed.ToArray())
			{
				i(this, e);
			}
		}
		#endregion
	}
}
