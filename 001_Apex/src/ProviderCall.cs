/*
 * Base for provider operations that callers poll through Done and Success.
 */
using System;
using ClientSDK.Renrevel;

public class ProviderCall : IAsyncOp {

	public int TimeoutMS;

	private DateTime _start;

	protected virtual bool _isDone { get; set; }

	public virtual void Go() {
		_start = DateTime.Now;
	}

	public bool Done {
		get {
			// For example, with TimeoutMS 1000 this is true 1200 ms after Go even while _isDone is
			// false; with TimeoutMS 0 only _isDone counts.
			return _isDone || TimeoutMS > 0 && (DateTime.Now - _start).TotalMilliseconds > TimeoutMS;
		}
		set {
			_isDone = value;
		}
	}

	public virtual bool Success { get; set; }
}
