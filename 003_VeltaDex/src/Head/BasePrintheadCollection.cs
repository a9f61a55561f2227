/*
 * Holds a set of printheads and turns their per-head load data into carriage swaths for transfer.
 * Each swath passes through a fixed pool of HeadSwath buffers. MakeHeadSwaths has every head build
 * its loads in parallel. MakeCarriageSwath then takes a free buffer, pads all heads to the same
 * load count, writes a header, interleaves the loads and queues the buffer. SendCarriageSwath
 * serializes the oldest queued buffer, hands the bytes to XferSwathData, clears the buffer and
 * returns it to the free queue. Subclasses supply the header layout and the transfer.
 */
using System;
using System.Collections.Generic;
using VeltaDex.USB;

namespace VeltaDex.Head {
	public abstract class BasePrintheadCollection<T> where T : BasePrinthead {
		protected readonly List<T> heads = null;
		public readonly HeadIndexer<T> Heads = null;

		public class HeadIndexer<U> : System.Collections.Generic.IEnumerable<U> where U : BasePrinthead {
			private readonly BasePrintheadCollection<U> headCollection = null;
			internal HeadIndexer(BasePrintheadCollection<U> parent) {
				this.headCollection = parent;
			}
			/// <summary>
			/// Returns null for an index at or past the count; a negative index still throws from
			/// the list.
			/// </summary>
			public virtual U this[int index] {
				get {
					if (this.headCollection.heads.Count > index) {
						return this.headCollection.heads[index];
					}
					return default(U);
				}
			}
			/// <summary>
			/// Returns the first head whose HeadName equals the name, or null if none does.
			/// </summary>
			public virtual U this[string name] {
				get {
					return this.headCollection.heads.Find(delegate(U head) {
						return head.HeadName == name;
					});
				}
			}
			#region IEnumerable Members

			public System.Collections.Generic.IEnumerator<U> GetEnumerator() {
				return this.headCollection.heads.GetEnumerator();
			}

			System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() {
				return this.headCollection.heads.GetEnumerator();
			}

			#endregion
		}

		/// <summary>
		/// Free buffers and filled buffers waiting for transfer; a buffer sits in one queue at a
		/// time, and between calls the two queues together hold bufferCount buffers.
		/// </summary>
		protected readonly Queue<HeadSwath> muxBuffersAvailable = null;
		protected readonly Queue<HeadSwath> muxBuffersToSend = null;

		protected int usbBlockSizeBytes = 512;
		protected int bufferCount = 3;

		protected int bitsPerPixel;
		protected double hDPI;
		protected double vDPI;

		public BasePrintheadCollection() {
			bufferCount = 3;
			this.heads = new List<T>();
			muxBuffersAvailable = new Queue<HeadSwath>();
			muxBuffersToSend = new Queue<HeadSwath>();
			for (int i = 0; i < bufferCount; i++) {
				// Starts with three empty buffers, so at most three swaths can be built ahead of
				// sending.
				muxBuffersAvailable.Enqueue(new HeadSwath());
			}
			this.Heads = new HeadIndexer<T>(this);
		}

		public void AddHead(T head) {
			this.heads.Add(head);
		}

		public virtual void InitHeadLines(long hBytes) {
			for (int i = 0; i < this.heads.Count; i++) {
				BasePrinthead pt = this.heads[i];
				pt.InitHeadLines(hBytes);
			}
		}

		public virtual void SetHeadProperties(double hDPI, double vDPI, int bitsPerPixel) {
			this.hDPI = hDPI;
			this.vDPI = vDPI;
			this.bitsPerPixel = bitsPerPixel;
			foreach (BasePrinthead pt in this.heads) {
				pt.SetHeadProperties(hDPI, vDPI, bitsPerPixel);
			}
		}

		public virtual void SetHeadProperties(double hDPI, double vDPI) {
			// Defaults to one bit per pixel.
			SetHeadProperties(hDPI, vDPI, 1);
		}

		public void UpdateHeadProperties() {
			foreach (BasePrinthead pt in this.heads) {
				pt.UpdateHeadProperties();
			}
		}

		public void ClearHeads() {
			foreach (BasePrinthead head in this.heads) {
				head.Clear();
			}
		}

		public void ActivateAllHeads() {
			foreach (BasePrinthead head in this.heads) {
				head.PrintActive = true;
			}
		}

		public void DeactivateAllHeads() {
			foreach (BasePrinthead head in this.heads) {
				head.PrintActive = false;
			}
		}

		public virtual void SendCarriageSwath() {
			// Does nothing when no swath is queued.
			if (this.muxBuffersToSend.Count > 0) {
				byte[] dataBytes;
				HeadSwath buffer = this.muxBuffersToSend.Dequeue();
				dataBytes = buffer.ToBytes();
				XferSwathData(dataBytes, dataBytes.Length);
				dataBytes = null;
				buffer.Clear();
				this.muxBuffersAvailable.Enqueue(buffer);
			}
		}

		protected abstract void XferSwathData(List<byte> swathData, long dataLength);
		protected abstract void XferSwathData(byte[] swathData, long dataLength);

		public virtual void ClearSwathBuffers() {
			// Drops any queued, unsent swaths and refills the free queue with new buffers.
			this.muxBuffersAvailable.Clear();
			this.muxBuffersToSend.Clear();
			for (int i = 0; i < bufferCount; i++) {
				this.muxBuffersAvailable.Enqueue(new HeadSwath());
			}
		}

		/// <summary>
		/// Finds the largest load count and pads every other head up to it with loads of that
		/// head's BytesPerHeadLoad size. For example, counts 5 and 3 pad the second head by 2 and
		/// return 5. With no heads it returns 0.
		/// </summary>
		protected virtual int MatchHeadLoadWidths() {
			int maxSize = 0;
			int numheads = this.heads.Count;

			for (int h = 0; h < numheads; h++) {
				if (this.heads[h].Loads.Count > maxSize) {
					maxSize = this.heads[h].Loads.Count;
				}
			}

			// Pad the smaller heads loads so they're all the same size
			for (int i = 0; i < numheads; i++) {
				this.heads[i].Loads.PadHeadLoads(maxSize - this.heads[i].Loads.Count, this.heads[i].BytesPerHeadLoad);
			}
			return maxSize;
		}

		public virtual void MakeHeadSwaths() {
			MakeHeadSwaths(false);
		}

		public virtual void MakeHeadSwaths(bool reversePass) {
			int numHeads = this.heads.Count;
			List<IAsyncResult> iResults = new List<IAsyncResult>();
			Action<T> makeheadDelegate = new Action<T>((head) => { head.MakeHeadLoads(reversePass); });
			for (int i = 0; i < numHeads; i++) {
				// Each head's MakeHeadLoads runs on a thread-pool thread through the delegate's
				// BeginInvoke; the delegate is passed as the async state so it can be recovered
				// below.
				iResults.Add(makeheadDelegate.BeginInvoke(this.heads[i], null, makeheadDelegate));
			}
			// EndInvoke blocks until that head finishes and rethrows any exception it raised, so
			// the method returns only after every head has built its loads.
			for (int i = 0; i < iResults.Count; i++) {
				IAsyncResult asyncResult = iResults[i];
				makeheadDelegate = (Action<T>)asyncResult.AsyncState;
				makeheadDelegate.EndInvoke(asyncResult);
			}
		}

		/// <summary>
		/// Same as above, but passes the horizontal interlace count and phase on to each head.
		/// </summary>
		public virtual void MakeHeadSwaths(bool reversePass, int horizontalInterlace, int horizontalInterlacePhase) {
			int numHeads = this.heads.Count;
			List<IAsyncResult> iResults = new List<IAsyncResult>();
			Action<T> makeheadDelegate = new Action<T>((head) => {
				head.MakeHeadLoads(reversePass, horizontalInterlace, horizontalInterlacePhase);
			});
			for (int i = 0; i < numHeads; i++) {
				iResults.Add(makeheadDelegate.BeginInvoke(this.heads[i], null, makeheadDelegate));
			}
			for (int i = 0; i < iResults.Count; i++) {
				IAsyncResult asyncResult = iResults[i];
				makeheadDelegate = (Action<T>)asyncResult.AsyncState;
				makeheadDelegate.EndInvoke(asyncResult);
			}
		}

		public int CarriageSwathsReadyToSend {
			get {
				return this.muxBuffersToSend.Count;
			}
		}

		public int CarriageSwathBuffersAvailable {
			get {
				return this.muxBuffersAvailable.Count;
			}
		}

		public virtual int MakeCarriageSwath() {
			return MakeCarriageSwath(false);
		}

		public virtual int MakeCarriageSwath(bool reversePass) {
			// Dequeue throws when no free buffer is left, so callers check
			// CarriageSwathBuffersAvailable first; the returned fire count is the padded load
			// count per head.
			HeadSwath muxOutBuffer = this.muxBuffersAvailable.Dequeue();
			muxOutBuffer.Clear();
			int fires = MatchHeadLoadWidths();
			this.MuxHeadLoads(muxOutBuffer, reversePass, fires);
			this.muxBuffersToSend.Enqueue(muxOutBuffer);
			return fires;
		}

		public int MaximumPixelShiftX {
			get {
				int maxShiftX = 0;
				foreach (T head in heads) {
					if (head.MaximumXPixel > maxShiftX) {
						maxShiftX = head.MaximumXPixel;
					}
				}
				return maxShiftX;
			}
		}
		public int MaximumPixelShiftXReverse {
			get {
				int maxShiftX = 0;
				foreach (T head in heads) {
					if (head.MaximumXPixelReverse > maxShiftX) {
						maxShiftX = head.MaximumXPixelReverse;
					}
				}
				return maxShiftX;
			}
		}
		public int MinimumPixelShiftX {
			get {
				// Stays int.MaxValue when there are no heads, while the maximum properties return
				// 0 in that case.
				int minShiftX = int.MaxValue;
				foreach (T head in heads) {
					if (head.MinimumXPixel < minShiftX) {
						minShiftX = head.MinimumXPixel;
					}
				}
				return minShiftX;
			}
		}
		public int MinimumPixelShiftXReverse {
			get {
				int minShiftX = int.MaxValue;
				foreach (T head in heads) {
					if (head.MinimumXPixelReverse < minShiftX) {
						minShiftX = head.MinimumXPixelReverse;
					}
				}
				return minShiftX;
			}
		}

		protected abstract void ConstructCarriageSwathHeader(HeadSwath muxOutBuffer, bool reversePass, int fires);

		protected virtual void MuxHeadLoads(HeadSwath muxOutBuffer, bool reverse, int fires) {
			// Reverses each head's Loads in place, so the lists stay reversed after this call.
			if (reverse) {
				for (int i = 0; i < heads.Count; i++) {
					heads[i].Loads.Reverse();
				}
			}
			ConstructCarriageSwathHeader(muxOutBuffer, reverse, fires);
			// Writes loads fire by fire, one per head in list order: two heads A and B with three
			// fires give A0 B0 A1 B1 A2 B2.
			for (int load = 0; load < fires; load++) {
				for (int head = 0; head < this.heads.Count; head++) {
					muxOutBuffer.Add(this.heads[head].Loads[load]);
				}
			}
		}

		public List<T> PrintActiveHeads {
			get {
				// Builds a new list on every read, so changing it does not alter the collection.
				return this.heads.FindAll(delegate(T head) { return head.PrintActive; });
			}
		}
	}
}
