using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Net;
using System.Threading;

namespace homegrown.net {
	/// <summary>
	/// The state of one download, shared between the async callbacks. The fast buffer is used when
	/// Content-Length is known, and a list of boxed bytes otherwise.
	/// </summary>
	public class DownloadInfo {
		private const int BufferSize = 1024;

		public byte[] BufferRead; // Data read from stream;
		public bool useFastBuffers;
		public byte[] dataBufferFast;
		public ArrayList dataBufferSlow;
		public int dataLength; // expected data length
		public int bytesProcessed; // bytes read so far
		public WebRequest Request; // request object
		public Stream ResponseStream;
		public DownloadProgressHandler ProgressCallback;

		public DownloadInfo() {
			BufferRead = new byte[BufferSize];
			Request = null;
			dataLength = -1;
			bytesProcessed = 0;
			useFastBuffers = true;
		}
	}

	public class WebDownload {

		private const int BUFFER_SIZE = 1024;
		// Define the "download complete" event.
		public ManualResetEvent allDone = new ManualResetEvent(false);

		// Start the download process.
		public byte[] Download(String url, DownloadProgressHandler progressCB) {
			// One shared event per instance, so two downloads at once on the same WebDownload
			// would clash.
			allDone.Reset();
			Uri httpSite = new Uri(url);
			WebRequest request = WebRequest.Create(httpSite);
			DownloadInfo info = new DownloadInfo();
			info.Request = request;
			info.ProgressCallback += progressCB; // encapsulate progress callback
			try {
				// Pass our ourselves around.
				request.BeginGetResponse(ResponseCallback, info);
				// Wait until the ManualResetEvent is set
				allDone.WaitOne();
				
				if(info.useFastBuffers) {
					return info.dataBufferFast;
				} else {
					byte[] buf = new byte[info.dataBufferSlow.Count];
					for(int i =0; i < info.dataBufferSlow.Count; i++) {
                        buf[i] = (byte)info.dataBufferSlow[i];
                    }

					return buf;
				}
			} catch(Exception) {
				// On failure the caller gets null. A failed response is reported only through the
				// callback with (-2, -2) and then returns the empty data state.
				return null;
			}
		}

		private void ResponseCallback(IAsyncResult ar) {
			// Get the Info object back.
			DownloadInfo info = (DownloadInfo)ar.AsyncState;
			// Store the request object to use its properties.
			WebRequest request = info.Request;
			// get Response object
			WebResponse response;
			try {
				response = request.EndGetResponse(ar);
			} catch {
				if(info.ProgressCallback != null) {
					info.ProgressCallback(-2, -2); // -2 means error
				}
				allDone.Set();
				return;
			}
			// get expected data length
			string sLength = response.Headers["Content-Length"];
			int length;
			if(sLength != null && int.TryParse(sLength, NumberStyles.Integer, CultureInfo.InvariantCulture, out length) && length >= 0) {
				info.dataLength = length;
				// Starts at most 1024 bytes and grows by EnsureCapacity, so a false large
				// Content-Length does not allocate everything up front.
				info.dataBufferFast = new byte[Math.Min(length, BUFFER_SIZE)];
			} else {
				info.useFastBuffers = false;
				info.dataBufferSlow = new ArrayList(BUFFER_SIZE);
			}
			// Save response stream.
			Stream stream = response.GetResponseStream();
			info.ResponseStream = stream;
			// Begin reading contents of the stream
			stream.BeginRead(info.BufferRead, 0, BUFFER_SIZE, ReadCallBack, info);
		}

		private void ReadCallBack(IAsyncResult asyncResult) {
			// Get Info object.
			DownloadInfo info = (DownloadInfo)asyncResult.AsyncState;
			// Contents of the Web page are contained in result.BufferRead.
			// Get the new data and the stream that is reading the data.
			Stream responseStream = info.ResponseStream;
			// End the call; put count of characters read into bytesRead.
			int bytesRead;
			try {
				bytesRead = responseStream.EndRead(asyncResult);
			} catch {
				responseStream.Close();
				// A broken read gives the caller null, as a failed response does.
				info.useFastBuffers = true;
				info.dataBufferFast = null;
				if(info.ProgressCallback != null) {
					info.ProgressCallback(-2, -2); // -2 means error
				}
				allDone.Set();
				return;
			}
			// If some data has been read, store it into the data buffer.
			if(bytesRead > 0) {
				if(info.useFastBuffers) {
					EnsureCapacity(info, info.bytesProcessed + bytesRead);
					Array.Copy(info.BufferRead, 0, info.dataBufferFast, info.bytesProcessed, bytesRead);
				} else {
					for(int i = 0; i < bytesRead; i++) {
                        info.dataBufferSlow.Add(info.BufferRead[i]);
                    }
				}
				info.bytesProcessed += bytesRead; // count bytes received
				if(info.ProgressCallback != null) {
					// Call delegate to handle new data.
					info.ProgressCallback(info.bytesProcessed, info.dataLength);
				}
				// Get the rest of the stream.
				responseStream.BeginRead(info.BufferRead, 0, BUFFER_SIZE, ReadCallBack, info);
			} else {
				// Close down the response stream.
				responseStream.Close();
				// Trims the array to the bytes actually received, which may be fewer than
				// Content-Length.
				if(info.useFastBuffers && info.dataBufferFast.Length != info.bytesProcessed) {
					Array.Resize(ref info.dataBufferFast, info.bytesProcessed);
				}
				// Set the ManualResetEvent so the main thread can exit.
				allDone.Set();
			}
		}

		private static void EnsureCapacity(DownloadInfo info, int required) {
			if(required <= info.dataBufferFast.Length) return;
			// Doubles the buffer but never beyond the declared length when the data still fits it.
			// For example, 1024 full, 1500 needed, 3000 declared gives min(2048, 3000) = 2048.
			long size = Math.Max(required, (long)info.dataBufferFast.Length * 2);
			if(required <= info.dataLength) size = Math.Min(size, info.dataLength);
			Array.Resize(ref info.dataBufferFast, (int)Math.Min(size, int.MaxValue));
		}
	}
}
