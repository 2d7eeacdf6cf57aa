using UnityEngine;
using System; 
using System.Diagnostics;
using System.Collections.Generic;

/// <summary>
/// Logger.
/// </summary>
public class Logger
{
	/// <summary>
	/// Initializes a new instance of the <see cref="Logger"/> class.
	/// </summary>
	/// <param name="name">Name.</param>
	public Logger (string name)
	{
		this.name = name;
		this.minLevel = 0;
	}

	/// <summary>
	/// Gets the name.
	/// </summary>
	/// <value>The name.</value>
	public string name { get; private set; }

	/// <summary>
	/// Gets or sets the minimum level.
	/// </summary>
	/// <value>The minimum level.</value>
	public int minLevel { get; set; }

	/// <summary>
	/// Determines if the specified level is at or above the minimum level.
	/// </summary>
	/// <returns><c>true</c>, if enabled for the level, <c>false</c> otherwise.</returns>
	/// <param name="level">Level.</param>
	public bool IsEnabledForLevel (int level)
	{
		// Levels at or below the global disabled level are dropped before the per-logger minimum
		// is checked, so the global switch overrides any minLevel.
		if (level <= Logging.disabledLevel) {
			return false;
		}
		// minLevel is inclusive: with minLevel 20, level 20 passes and level 19 is dropped. The
		// default of 0 lets every level above the global disabled level through.
		if (level < this.minLevel) {
			return false;
		}
		return true;
	}

	/// <summary>
	/// Adds the handler.
	/// </summary>
	/// <param name="handler">Handler.</param>
	public void AddHandler (LogHandler handler)
	{
		this._handlers.Add (handler);
	}

	/// <summary>
	/// Removes the handler.
	/// </summary>
	/// <param name="handler">Handler.</param>
	public void RemoveHandler (LogHandler handler)
	{
		this._handlers.Remove (handler);
	}

	/// <summary>
	/// Adds the filter.
	/// </summary>
	/// <param name="filter">Filter.</param>
	public void AddFilter (LogFilter filter)
	{
		_filter += filter;
	}
	
	/// <summary>
	/// Removes the filter.
	/// </summary>
	/// <param name="filter">Filter.</param>
	public void RemoveFilter (LogFilter filter)
	{
		_filter -= filter;
	}

	/// <summary>
	///  Logs a message with integer level, and text and arguments.
	/// </summary>
	/// <param name="level">Level.</param>
	/// <param name="message">Message.</param>
	/// <param name="args">Arguments.</param>
	public void Log (int level, string message, params object[] args)
	{
		// The null casts pick the five-argument overload, not the params overload, which avoids
		// calling itself.
		Log (level, message, args, (StackTrace)null, (Exception)null);
	}

	/// <summary>
	/// Logs a message of DEBUG level with text and arguments.
	/// </summary>
	public void LogDebug(string message, params object[] args)
	{
		// Fixed levels are DEBUG 10, INFO 20, WARNING 30, ERROR 40 and CRITICAL 50. Keep these
		// numbers in step with the level names Logging returns.
		Log(10, message, args, (StackTrace)null, (Exception)null);
	}

	/// <summary>
	/// Logs a message of INFO level with text and arguments.
	/// </summary>
	public void LogInfo(string message, params object[] args)
	{
		Log(20, message, args, (StackTrace)null, (Exception)null);
	}
	
	/// <summary>
	/// Logs a message of WARNING level with text and arguments.
	/// </summary>
	public void LogWarning(string message, params object[] args)
	{
		Log(30, message, args, (StackTrace)null, (Exception)null);
	}
	
	/// <summary>
	/// Logs a message of ERROR level with text and arguments.
	/// </summary>
	public void LogError(string message, params object[] args)
	{
		Log(40, message, args, (StackTrace)null, (Exception)null);
	}
	
	/// <summary>
	/// Logs a message of CRITICAL level with text and arguments.
	/// </summary>
	public void LogCritical(string message, params object[] args)
	{
		Log(50, message, args, (StackTrace)null, (Exception)null);
	}
	
	/// <summary>
	/// Logs an exception, with text and arguments.
	/// </summary>
	/// <param name="exception">Exception.</param>
	/// <param name="message">Message.</param>
	/// <param name="args">Arguments.</param>
	public void LogException (Exception exception, string message, params object[] args)
	{
		// Exceptions are logged at ERROR level (40), so a minLevel above 40 also drops them.
		Log (40, message, args, (StackTrace)null, exception);
	}

	/// <summary>
	/// Logs a message with integer level and optional stack trace, exception and arguments.
	/// </summary>
	/// <param name="level">Level.</param>
	/// <param name="message">Message.</param>
	/// <param name="args">Arguments.</param>
	/// <param name="stackTrace">Stack trace.</param>
	/// <param name="exception">Exception.</param>
	public void Log (int level, string message, object[] args, StackTrace stackTrace, Exception exception)
	{
		Log (new LogRecord (name, level, message, args, stackTrace, exception), true);
	}
	
	/// <summary>
	/// Log the specified record and logToParents.
	/// </summary>
	/// <param name="record">Record.</param>
	/// <param name="logToParents">If set to <c>true</c> log to parents.</param>
	private void Log (LogRecord record, bool logToParents)
	{
		if (!IsEnabledForLevel (record.level)) {
			return;
		}
		
		// All filters are combined into one multicast delegate. Each filter is called in turn,
		// and any one of them can reject a record.
		if (this._filter != null) {
			foreach (LogFilter filter in this._filter.GetInvocationList ()) {
				if (!filter (record)) {
					return;
				}
			}
		}

		// Iterates over a copy, so a handler may add or remove handlers during Handle without
		// breaking the loop. Such changes take effect from the next record.
		List<LogHandler> relevantHandlers = new List<LogHandler> (this._handlers);
		foreach (var handler in relevantHandlers) {
			handler.Handle(record);
		}
		
		// Parents are called with logToParents false, so a record climbs only one step and never
		// recurses. Each parent still applies its own level check and filter to the same record.
		if (logToParents) {
			// The parent list is copied too, so the set of loggers can change while the record is
			// being delivered.
			List <Logger> relevantLoggers = new List<Logger>(Logging.GetParentLoggers(name));
			foreach (var logger in relevantLoggers) {
				logger.Log(record, false);
			}
		}
	}

	private LogFilter _filter;
	private List<LogHandler> _handlers = new List<LogHandler> (); 
}
