using System;

/// <summary>
/// Fixed-size byte ring shared between threads. Read and Write never block: Read returns what is
/// there (0 when empty), and Write drops the oldest unread bytes when the ring is full.
/// </summary>
public class CircularStream {
	
	private byte[] buffer;
	private int start = 0; // index of the oldest unread byte
	private int count = 0; // number of unread bytes
	private object sync = new object();
	
	public CircularStream(int capacity) {
		this.buffer = new byte[capacity];
	}
	
	/// <summary>
	/// Copies up to count unread bytes into data at offset and returns how many were copied.
	/// </summary>
	public int Read(byte[] data, int offset, int count) {
		lock(this.sync) {
			int read = Math.Min(count, this.count);
			for(int i = 0; i < read; i++) {
				data[offset + i] = this.buffer[this.start];
				this.start = (this.start + 1) % this.buffer.Length;
			}
			this.count -= read;
			return read;
		}
	}
	
	/// <summary>
	/// Appends count bytes from data at offset; when the ring is full the oldest bytes are lost.
	/// </summary>
	public void Write(byte[] data, int offset, int count) {
		lock(this.sync) {
			for(int i = 0; i < count; i++) {
				if(this.count == this.buffer.Length) {
					this.start = (this.start + 1) % this.buffer.Length;
					this.count--;
				}
				this.buffer[(this.start + this.count) % this.buffer.Length] = data[offset + i];
				this.count++;
			}
		}
	}
	
	/// <summary>
	/// Discards every unread byte.
	/// </summary>
	public void Flush() {
		lock(this.sync) {
			this.start = 0;
			this.count = 0;
		}
	}
}
