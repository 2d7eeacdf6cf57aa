/*
 * Sends each log record to the Unity console as a log, warning or error, according to its level.
 */
using UnityEngine;

public class UnityConsoleHandler : LogHandler {
	protected override void Emit(LogRecord record) {
		if (record.level < 30) {
			Debug.Log(Format(record));
		} else if (record.level < 40) {
			Debug.LogWarning(Format(record));
		} else {
			Debug.LogError(Format(record));
		}
	}
}
