/*
 * Appends each string received on the "Input" connection point as one line to a text file that Run
 * opens and Shutdown closes. Input arriving before Run or after Shutdown finds a null writer and
 * is dropped.
 */
using System;
using System.IO;

namespace NorveTia.ModuleLibrary.Modules {
  class FileTextWriter : ModuleBase {

    private static readonly log4net.ILog _logger = log4net.LogManager.GetLogger(typeof(FileTextWriter));

    private StreamWriter _writer;

    [AttributeConfigurableParameter]
    public string FileName { get; set; }

    [AttributeConfigurableParameter]
    public bool AppendWhenExisting { get; set; }

    [AttributeConnectionPointInput("Input", false)]
    private void OnInput(NorveTia.ModuleLibrary.ConnectionPoints.ConnectionPointTypeString data, ModuleBase sender) {
      if (null == _writer) {
        return;
      }

      WriteFile(data.Buffer);
    }

    public override void Run() {
      _logger.Info("Started");

      // With AppendWhenExisting false an existing file is overwritten; AutoFlush pushes every line
      // to the file as soon as it is written.
      _writer = new StreamWriter(FileName, AppendWhenExisting);
      _writer.AutoFlush = true;
    }

    public override void Shutdown() {
      if (null != _writer) {
        _writer.Close();
        _writer =  null;
      }

      _logger.Info("Stopped");
    }

    private void WriteFile(string data) {
      // Moves the stream to its end before each line, so every line lands after the file's current
      // end.
      _writer.BaseStream.Seek(0, SeekOrigin.End);
			_writer.WriteLine(data);
    }
  }
}
