using System;

/// <summary>
/// Decides whether a logger passes a record on; false drops it.
/// </summary>
public delegate bool LogFilter(LogRecord record);

/// <summary>
/// Base of the log outputs: a handler writes each record it is given through Emit, as one line
/// made by Format.
/// </summary>
public abstract class LogHandler
{
	/// <summary>
	/// When set, makes each line in place of the default format.
	/// </summary>
	public Func<LogRecord, string> formatter;

	public void Handle(LogRecord record)
	{
		Emit(record);
	}

	protected abstract void Emit(LogRecord record);

	/// <summary>
	/// "2015-01-02 03:04:05 [INFO] root: message", followed by the exception when there is one.
	/// </summary>
	protected virtual string Format(LogRecord record)
	{
		if (formatter != null)
		{
			return formatter(record);
		}
		string line = string.Format("{0:yyyy-MM-dd HH:mm:ss} [{1}] {2}: {3}", record.time, record.levelName, record.loggerName, record.formattedMessage);
		if (record.exception != null)
		{
			line += Environment.NewLine + record.exception;
		}
		return line;
	}
}
