/*
 * A process-wide registry of named loggers and of names for numeric log levels, plus shortcut
 * methods that log through the "root" logger. Dotted logger names form a hierarchy:
 * GetParentLoggers walks a name's prefixes from nearest to farthest and looks each one up through
 * GetLogger. The shortcuts pass fixed levels (10, 20, 30, 40, 50) that match the names in the
 * level table. Both dictionaries are static and shared by every caller.
 */
using System;
using System.Collections.Generic;

public static class Logging {
	static Dictionary<string, Logger> _loggers = new Dictionary<string, Logger>();
	/// <summary>
	/// Levels missing from this table still get a name from GetLevelName. AddLevelName can add new
	/// entries or replace existing ones.
	/// </summary>
	static Dictionary<int, string> _levelNames = new Dictionary<int, string> {
		{0, "NOTSET"},
		{10, "DEBUG"},
		{20, "INFO"},
		{30, "WARNING"},
		{40, "ERROR"},
		{50, "CRITICAL"},
	};
	static int _disabledLevel = 0;

	public static int disabledLevel {
		get { return _disabledLevel; }
		set { _disabledLevel = value; }
	}

	/**
	 * ロガーを取得する。
	 * ロガーが取得されていない場合は、新規に作成される。
	 *
	 * @param name ロガーの名前。デフォルトは「root」
	 */
	public static Logger GetLogger(string name = "root") {
		return _loggers.GetValueOrAddDefault(name, key => new Logger(key));
	}

	/**
	 * ログレベルに対応した名前を取得する。
	 * 対応した名前がない場合は「Level {level}」が返される。
	 *
	 * @param level ログレベル
	 */
	public static string GetLevelName(int level) {
		string name;
		if (_levelNames.TryGetValue(level, out name)) {
			return name;
		}
		// For example, level 25 has no entry in the table, so this returns "Level 25".
		return string.Format("Level {0}", level);
	}

	/**
	 * ログレベル名を追加する。
	 * 既に設定されている場合は、値が上書きされる。
	 *
	 * @param level ログレベル
	 * @param name ログレベルに対応した名前
	 */
	public static void AddLevelName(int level, string name) {
		_levelNames[level] = name;
	}

	/// <summary>
	/// Parents come nearest first. For "root.valnetix-web-socket" the only parent is "root". Each
	/// parent goes through GetLogger, so a parent is fetched from the same registry as any other
	/// logger.
	/// </summary>
	public static IEnumerable<Logger> GetParentLoggers(string loggerName) {
		foreach (string parentName in GetParentLoggerNames(loggerName)) {
			Logger logger = GetLogger(parentName);
			if (logger != null) yield return logger;
		}
	}

	/// <summary>
	/// Each shortcut below sends the message and args, unformatted, to the root logger. The stack
	/// trace is always null. Only LogException passes an exception, and it logs at 40, the same
	/// level as LogError.
	/// </summary>
	public static void Log(int level, string message, params object[] args) {
		System.Diagnostics.StackTrace stackTrace = null;
		stackTrace = null;
		GetLogger().Log(level, message, args, stackTrace, null);
	}

	public static void LogDebug(string message, params object[] args) {
		System.Diagnostics.StackTrace stackTrace = null;
		stackTrace = null;
		GetLogger().Log(10, message, args, stackTrace, null);
	}

	public static void LogInfo(string message, params object[] args) {
		System.Diagnostics.StackTrace stackTrace = null;
		stackTrace = null;
		GetLogger().Log(20, message, args, stackTrace, null);
	}

	public static void LogWarning(string message, params object[] args) {
		System.Diagnostics.StackTrace stackTrace = null;
		stackTrace = null;
		GetLogger().Log(30, message, args, stackTrace, null);
	}

	public static void LogError(string message, params object[] args) {
		System.Diagnostics.StackTrace stackTrace = null;
		stackTrace = null;
		GetLogger().Log(40, message, args, stackTrace, null);
	}

	public static void LogCritical(string message, params object[] args) {
		System.Diagnostics.StackTrace stackTrace = null;
		stackTrace = null;
		GetLogger().Log(50, message, args, stackTrace, null);
	}

	public static void LogException(Exception exception, string message, params object[] args) {
		System.Diagnostics.StackTrace stackTrace = null;
		stackTrace = null;
		GetLogger().Log(40, message, args, stackTrace, exception);
	}

	/// <summary>
	/// This walks the name by cutting it at its last '.' each time. For example, "a.b.c" yields
	/// "a.b" and then "a". A name with no dot yields nothing.
	/// </summary>
	static IEnumerable<string> GetParentLoggerNames(string name) {
		while (true) {
			int index = name.LastIndexOf('.');
			if (index == -1) yield break;
			name = name.Substring(0, index);
			yield return name;
		}
	}
}
