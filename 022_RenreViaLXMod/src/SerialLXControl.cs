/*
 * Implements ILXControl using serial-port modem lines: each configured signal maps to DTR or RTS
 * on the open port, optionally inverted. The config round-trips as XML through LoadConfig and
 * GetConfig. Open uses either the named port or, when the auto option is configured, the first
 * port that opens when scanning from the end of the list. Calls that drive lines need Open to have
 * succeeded.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.IO.Ports;
using System.Windows.Forms;
using System.Xml.Serialization;
using RenreVia.Base.Interfaces;

namespace RenreVia.LXMod
{
  internal class SerialLXControl : ILXControl
  {
    private SerialLXConfig _config;
    private SerialPort _port;

    public SerialLXControl()
    {
      _config = new SerialLXConfig();
    }
    

    #region ILXControl Members

    public bool IsAvailable()
    {
      return SerialPort.GetPortNames().Length != 0;
    }

    public void LoadConfig(string config)
    {
      // Closes any port opened under the previous config before that config is replaced.
      Reset();
     
      if (string.IsNullOrEmpty(config))
      {
        _config = new SerialLXConfig();
        return;
      }

      var ls = new XmlSerializer(typeof(SerialLXConfig));
      using (TextReader tr = new StringReader(config))
      {
        _config = (SerialLXConfig)ls.Deserialize(tr);
      }

      // A null result from deserialization falls back to a default config.
      if (_config == null)
      {
        _config = new SerialLXConfig();
      }
    }

    public void ControlShutter(bool enable)
    {
      // XOR applies the inversion: enable true with invert false sets the line high, and with
      // invert true sets it low.
      ControlOutput(_config.LXControlLine, _config.InvertLXControlLine ^ enable);
    }

    



    public void TurnAmpOff(bool enable)
    {
      ControlOutput(_config.AmpControlLine, enable ^ _config.InvertAmpControlLine);
    }

    

    public void StartExposure()
    {
      // The exposure line's active level is high unless inverted; StopExposure drives the opposite
      // level.
      ControlOutput(_config.ExposureControlLine, !_config.InvertExposureControlLine);
    }

    public void StopExposure()
    {
      ControlOutput(_config.ExposureControlLine, _config.InvertExposureControlLine);
    }

    public bool DoConfigControl(IWin32Window parentWindow)
    {
      using (var cc = new SerialLXConfigControl(_config))
      {
        return cc.ShowDialog(parentWindow) == DialogResult.OK;
      }
    }

    public bool CanControlShutter()
    {
      return _config.LXControlLine != SerialLine.None;
    }

    public bool CanTurnAmpOff()
    {
      return _config.AmpControlLine != SerialLine.None;
    }

    public string GetConfig()
    {
      var ls = new XmlSerializer(typeof(SerialLXConfig));
      using (var sw = new StringWriter())
      {
        ls.Serialize(sw, _config);
        return sw.ToString();
      }
    }



    public bool CanTakeLongExposures()
    {
      // Long exposures need both an open port and an assigned exposure line.
      if (_port != null && _config != null && _config.ExposureControlLine != SerialLine.None)
      {
        return true;
      }
      return false;
    }

    [SuppressMessage("Microsoft.Usage", "CA2213:DisposableFieldsShouldBeDisposed", MessageId = "_port")]

    public void Dispose()
    {
      Reset();
    }

    public string Description
    {
      get { return Resources.SerialLXControl_Description_Serial_LX_Configuration____; }
    }

    public string TypeID
    {
      get { return "SerialLXControl"; }
    }

    public void Close()
    {
      Reset();
    }

    public bool Open()
    {
      try
      {
        // The auto-port option is detected by comparing the port name with the resource string.
        if (_config.portName == Resources.SerialLXControl_Open_Auto_USB)
        {
          return OpenAutoPort();
        }

        _port = new SerialPort(_config.portName);
        _port.Open();

        return true;
      }
      catch (Exception)
      {
        // Any failure leaves _port null, so CanTakeLongExposures then reports false.
        _port = null;
        return false;
      }
    }

    #endregion

    private void Reset()
    {
      _port?.Close();
      _port = null;
    }

    private void ControlOutput(SerialLine line, bool p)
    {
      switch (line)
      {
        case SerialLine.None:
          // A line set to None throws, so callers must check CanControlShutter or CanTurnAmpOff
          // before driving those lines.
          throw new InvalidOperationException();
        case SerialLine.DTR:
          _port.DtrEnable = p;
          break;
        case SerialLine.RTS:
          _port.RtsEnable = p;
          break;
      }
    }

    private bool OpenAutoPort()
    {
      var names = SerialPort.GetPortNames();
      // Scans from the last name backwards and keeps the first port that opens; for example, with
      // COM1 and COM3 it tries COM3 first.
      for (var i = names.Length - 1; i >= 0; i--)
      {
        try
        {
          _port = new SerialPort(names[i]);
          _port.Open();
          return true;
        }
        catch (Exception)
        {
          // The failed port is disposed before the next name is tried.
          _port?.Dispose();
          _port = null;
        }
      }

      return false;
    }
  }
}
