using UnityEngine;
using System; 
using System.Diagnostics; 

/// <summary>
/// Log record.
/// </summary>
public class LogRecord
{
	/// <summary>
	/// Initializes a new instance of the <see cref="LogRecord"/> class.
	/// </summary>
	/// <param name="loggerName">Logger name.</param>
	/// <param name="level">Level.</param>
	/// <param name="message">Message.</param>
	/// <param name="args">Arguments.</param>
	/// <param name="stackTrace">Stack trace.</param>
	/// <param name="exception">Exception.</param>
	public LogRecord (string loggerName, int level, string message, object[] args, StackTrace stackTrace, Exception exception)
	{
		this.loggerName = loggerName;
		this.level = level;
		this._message = message;
		this._args = args;
		this.stackTrace = stackTrace;
		this.exception = exception;
		// The timestamp is fixed in local time when the record is created, not when a handler
		// writes it. Every handler and parent therefore sees the same time.
		this._time = DateTime.Now;
	}

	/// <summary>
	/// Gets the name of the logger.
	/// </summary>
	/// <value>The name of the logger.</value>
	public string loggerName { get; private set; }
	
	/// <summary>
	/// Gets the level.
	/// </summary>
	/// <value>The level.</value>
	public int level { get; private set; }
	
	/// <summary>
	/// Gets the name of the level.
	/// </summary>
	/// <value>The name of the level.</value>
	public string levelName {
		// The level name is looked up on each read rather than stored in the record.
		get {
			return Logging.GetLevelName (level);
		}
	}
	
	/// <summary>
	/// Gets the message.
	/// </summary>
	/// <value>The message.</value>
	public string message {
		get {
			return this._message;
		}
	}
	
	/// <summary>
	/// Gets the arguments.
	/// </summary>
	/// <value>The arguments.</value>
	public object[] args {
		get {
			return this._args;
		}
	}
	
	/// <summary>
	/// Gets the formatted message.
	/// </summary>
	/// <value>The formatted message.</value>
	public string formattedMessage {
		get {
			// string.Format runs only when at least one argument exists. A message containing
			// literal braces and no arguments is returned unchanged, but with arguments those
			// braces must be escaped or Format throws.
			if (this._args != null && this._args.Length >= 1) {
				// Formatting happens again on every read and is not cached, so handlers that read
				// formattedMessage repeatedly pay the cost each time.
				return string.Format (this._message, this._args);
			} else {
				return this._message;
			}
		}
	}
	
	/// <summary>
	/// Gets the stack trace.
	/// </summary>
	/// <value>The stack trace.</value>
	public StackTrace stackTrace { get; private set; }
	
	/// <summary>
	/// Gets the exception.
	/// </summary>
	/// <value>The exception.</value>
	public Exception exception { get; private set; }
	
	/// <summary>
	/// Gets the time.
	/// </summary>
	/// <value>The time.</value>
	public DateTime time {
		get {
			return this._time;
		}
	}

	private string _message;
	private object[] _args;
	private DateTime _time;
}
