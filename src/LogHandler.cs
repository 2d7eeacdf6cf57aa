/*
 * Log handlers write each formatted record as one line to a stream and flush after every record.
 * The file variant opens a write-only FileStream in the given mode. Close and Dispose release the
 * writer once.
 */
using ex2D;
using System;
using System.IO;
using System.Text;
using UnityEngine;

public class StreamHandler : LogHandler, IDisposable
{
    private StreamWriter _writer;
    private bool disposed = false;

    public StreamHandler(Stream stream, Encoding encoding)
    {
        _writer = new StreamWriter(stream, encoding);
    }

    public StreamHandler(Stream stream)
    {
        _writer = new StreamWriter(stream);
    }

    ~StreamHandler()
    {
        Dispose(false);
    }

    public void Close()
    {
        this.Dispose();
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    protected override void Emit(LogRecord record)
    {
        _writer.WriteLine(Format(record));
        _writer.Flush();
    }

    protected virtual void Dispose(bool disposing)
    {
        if (disposed) return;
        // The writer is disposed only on explicit disposal, not from the finalizer; disposing it
        // also closes the underlying stream.
        if (disposing)
        {
            _writer.Dispose();
        }
        disposed = true;
    }
}

public class FileHandler : StreamHandler
{
    public FileHandler(string path, FileMode fileMode, Encoding encoding) : base(new FileStream(path, fileMode, FileAccess.Write), encoding)
    {
    }
}
