/*
 * Relays the progress of one connected UriInfo source to subscribers, tagging each event with this
 * handler's node key. Connect subscribes to the source's process, exception and disposed events.
 * Disconnect, or the source's own disposal, removes those subscriptions, and only one source can
 * be connected at a time. Process events update ProgressPercentage before Progress is raised.
 * Exceptions go to Exception subscribers, or the operation is cancelled when there are none.
 */
using System;
using SharedLibrary.IO;

namespace UpdateManagerCtrl
{
	public class ProgressHandler
	{
		public delegate void DescriptionChangedDelegate(ProgressHandler handler, UInt32 nodeKey);

		public delegate void ProgressDelegate(ProgressHandler handler, UInt32 nodeKey,
											  UriInfo.ProcessEventArgs processEventArgs);

		public delegate void ProgressErrorDelegate(ProgressHandler handler, UInt32 nodeKey, String errorMessage);

		public delegate void ProgressExceptionDelegate(ProgressHandler handler, UInt32 nodeKey,
													   UriInfo.ProcessExceptionEventArgs exceptionEventArgs);

		private SharedLibrary.IO.UriInfo source;
		private UInt32 nodeKey;
		private String description;

		public String Description
		{
			get { return description; }
			private set
			{
				description = value;
				EmitProgressDescriptionChanged();
			}
		}

		/// <summary>
		/// Divisor that keeps the scaled length within Int32 range; zero or less means it has not
		/// yet been computed for the current transfer.
		/// </summary>
		private float _progressBarScall;
		private float _maximum;
		/// <summary>
		/// Ratio of read position to source length, rising from 0 to 1 rather than 0 to 100.
		/// </summary>
		public float ProgressPercentage { get; private set; }

		public void OnError(string errorMessage)
		{
			ProgressHandler.ProgressErrorDelegate handler = Error;
			if (handler != null)
				handler(this, nodeKey, errorMessage);
		}

		/// <summary>
		/// Starts a new step: the Description setter raises DescriptionChanged and the progress
		/// ratio is set back to zero.
		/// </summary>
		public void StartProgress(String description)
		{
			Description = description;
			ProgressPercentage = 0.0f;
			EmitProgressDescriptionChanged();
		}

		private void EmitProgressDescriptionChanged()
		{
			ProgressHandler.DescriptionChangedDelegate handler = DescriptionChanged;
			if (handler != null)
				handler(this, nodeKey);
		}

		public event ProgressHandler.DescriptionChangedDelegate DescriptionChanged;
		public event ProgressHandler.ProgressDelegate Progress;
		public event ProgressHandler.ProgressExceptionDelegate Exception;
		public event ProgressHandler.ProgressErrorDelegate Error;

		public ProgressHandler(UInt32 nodeKey)
		{
			this.nodeKey = nodeKey;
		}

		/// <summary>
		/// Throws if a source is already connected, so call Disconnect before switching to another
		/// source.
		/// </summary>
		public void Connect(SharedLibrary.IO.UriInfo source)
		{
			if (this.source == null)
			{
				this.source = source;
				this.source.OnProcessEvent += SourceOnOnProcessEvent;
				this.source.OnProcessExceptionEvent += SourceOnOnProcessExceptionEvent;
				this.source.OnDisposed += SourceOnOnDisposed;
			}
			else
				throw new InvalidOperationException("source is already connected");
		}

		public void Disconnect()
		{
			if (source != null)
			{
				source.OnProcessEvent -= SourceOnOnProcessEvent;
				source.OnProcessExceptionEvent -= SourceOnOnProcessExceptionEvent;
				source.OnDisposed -= SourceOnOnDisposed;
				source = null;
			}
			else
				throw new InvalidOperationException("source is already connected");
		}

		/// <summary>
		/// Drops every subscription when the source is disposed; unlike Disconnect, it does nothing
		/// when no source is connected.
		/// </summary>
		private void SourceOnOnDisposed(object sender, SharedLibrary.Tool.PropertyChangedEventArgs propertyChangedEventArgs)
		{
			if (source != null)
			{
				source.OnProcessEvent -= SourceOnOnProcessEvent;
				source.OnProcessExceptionEvent -= SourceOnOnProcessExceptionEvent;
				source.OnDisposed -= SourceOnOnDisposed;
				source = null;
			}
		}

		private void SourceOnOnProcessEvent(object sender, UriInfo.ProcessEventArgs processEventArgs)
		{
			var state = processEventArgs.CurrentStat;

			switch (state)
			{
				case UriInfo.ProcessStat.Start:
					{
						// Clearing the scale makes the next InProgress event recompute it, along
						// with _maximum, for the new source's length.
						_progressBarScall = 0;
						ProgressPercentage = 0;
						break;
					}

				case UriInfo.ProcessStat.InProgress:
					{
						// change _maximum because of large files (filestream max length is int!!)
						if (_progressBarScall <= 0)
						{
							if (processEventArgs.CurrentSource.Length > Int32.MaxValue)
							{
								_progressBarScall = processEventArgs.CurrentSource.Length/Int32.MaxValue;

								if ((processEventArgs.CurrentSource.Length%Int32.MaxValue) != 0)
									_progressBarScall += 1;
							}
							else
							{
								_progressBarScall = 1;
							}

							_maximum = (int) (processEventArgs.CurrentSource.Length/_progressBarScall);
						}

						// The read position is divided by the same scale, so the ratio still
						// equals position over length.
						var convertedReadPosition = processEventArgs.CurrentReadPosition/_progressBarScall;
						ProgressPercentage = convertedReadPosition/_maximum;
						break;
					}
			}

			// Raised for every state, including states the switch leaves unchanged.
			EmitProgress(processEventArgs);
		}

		private void EmitProgress(UriInfo.ProcessEventArgs progressEventArgs)
		{
			ProgressHandler.ProgressDelegate handler = Progress;
			if (handler != null)
				handler(this, nodeKey, progressEventArgs);
		}

		private void SourceOnOnProcessExceptionEvent(object sender, UriInfo.ProcessExceptionEventArgs processExceptionEventArgs)
		{
			ProgressHandler.ProgressExceptionDelegate handler = Exception;
			if (handler != null)
				handler(this, nodeKey, processExceptionEventArgs);
			else
				processExceptionEventArgs.Action = UriInfo.ProcessExceptionOption.Cancel;
		}
	}
}
