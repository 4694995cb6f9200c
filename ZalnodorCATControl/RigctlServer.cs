/*
 * Runs a TCP server that speaks the line-based rigctld text protocol, so rig-control clients can
 * read and change frequency, mode, split, VFO and PTT. StartAsync accepts connections and hands
 * each one to HandleClientAsync, which reads one command per line, runs it through ProcessCommand
 * under a single lock and writes the reply back. Reads are answered from the MainForm's
 * radioStatus and from a few fields kept here. Writes update radioStatus and raise
 * OnCommandReceived with semicolon-terminated command strings for the subscriber to send on. All
 * connections share these fields and radioStatus, and the lock makes their commands run one at a
 * time.
 */
using ZalnodorCATControl;
using System;
using System.Globalization;
using System.IO;
using System.Net.Sockets;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

public class RigctlServer
{
    /// <summary>
    /// Holds radioStatus, which is the shared record of VFO frequencies, modes, split and current
    /// VFO that most commands read or overwrite, plus the GetModeNumber and GetVFONumber lookups.
    /// </summary>
    private readonly MainForm _mainForm;
    private readonly TcpListener _server;
    /// <summary>
    /// Last transmit VFO named by an S command, or derived by s; S copies non-blank values into
    /// radioStatus.TXvfo.
    /// </summary>
    private string _txVFO;
    /// <summary>
    /// Working VFO name for the command in progress; X sets it without touching CurrVFO, and x
    /// reads whatever value the last command left here.
    /// </summary>
    private string _vfo;
    /// <summary>
    /// PTT value as last sent by T; t echoes it back without asking the radio, so it starts at "0"
    /// (receive).
    /// </summary>
    private string _ptt = "0";
    private string _splitMode;
    /// <summary>
    /// Passband text stored only by X and echoed by x; it stays null until then, and concatenating
    /// null gives an empty string.
    /// </summary>
    private string _passband;
    /// <summary>
    /// Keyer speed kept only in memory for L/l KEYSPD; nothing is sent to the radio.
    /// </summary>
    private string _keyspd = "15";
    bool _running;
    /// <summary>
    /// Serialises ProcessCommand across all client connections, because every connection mutates
    /// the same fields and radioStatus.
    /// </summary>
    private readonly object _commandLock = new object();

    /// <summary>
    /// Raised synchronously inside the command lock with a radio command string such as
    /// "FA00014074000;", so a slow handler delays every connected client.
    /// </summary>
    public event EventHandler<string> OnCommandReceived;

    private readonly Action<string> logCallback;

    /// <summary>
    /// Binds to all network interfaces but does not start listening; StartAsync must be called
    /// before any client can connect.
    /// </summary>
    public RigctlServer(Action<string> logCallback, MainForm mainForm, int port = 4532)
    {
        _mainForm = mainForm;
        this.logCallback = logCallback;
        _server = new TcpListener(IPAddress.Any, port);
    }

    public async Task StartAsync(CancellationToken cancellationToken)
    {
        _running = true;
        _server.Start();
        // Stopping the listener on cancellation makes the pending AcceptTcpClientAsync fail, which
        // is what breaks out of the await; the loop condition alone would wait for one more
        // client.
        cancellationToken.Register(() => _server.Stop());
        while (!cancellationToken.IsCancellationRequested && _running)
        {
            var client = await _server.AcceptTcpClientAsync();
            // Each connection runs concurrently, and HandleClientAsync catches its own exceptions
            // so the unawaited task never faults.
            HandleClientAsync(client); // fire-and-forget, intentionally not awaited
        }
        _server.Stop();
    }

    /// <summary>
    /// Serves one connection until the client closes it or sends a command starting with q or Q;
    /// the quit command still gets its RPRT 0 reply before the socket is disposed.
    /// </summary>
    private async Task HandleClientAsync(TcpClient client)
    {
        try
        {
            using (client)
            using (var stream = client.GetStream())
            using (var reader = new StreamReader(stream, Encoding.ASCII))
            using (var writer = new StreamWriter(stream, Encoding.ASCII) { AutoFlush = true })
            {
                string command;
                // One command per line; a null from ReadLineAsync means the client closed the
                // stream.
                while ((command = await reader.ReadLineAsync()) != null)
                {
                    string response;
                    try
                    {
                        lock (_commandLock)
                        {
                            // Many branches index Split results without checking the word count,
                            // so a missing argument throws here and the catch below turns it into
                            // RPRT -1 rather than dropping the connection.
                            response = ProcessCommand(command);
                        }
                    }
                    catch (Exception ex)
                    {
                        logCallback?.Invoke($"{DateTime.UtcNow:O} | Exception: {ex.Message} for {command}");
                        response = "RPRT -1\n";
                    }
                    await writer.WriteAsync(response);
                    if (command.StartsWith("q", StringComparison.OrdinalIgnoreCase))
                        break;
                }
            }
        }
        catch (Exception ex)
        {
            logCallback?.Invoke($"{DateTime.UtcNow:O} | Client connection error: {ex.Message}");
        }
    }

    /// <summary>
    /// Exact long-form backslash commands are matched first; everything else is routed on its first
    /// character, where lower case reads state and upper case changes it. The return value is the
    /// full reply text including trailing newlines.
    /// </summary>
    private string ProcessCommand(string command)
    {
        var response = string.Empty;

        switch (command)
        {
            case "\\get_powerstat":
                // recover from auto power off, so rigctld has to report that is powered up.
                OnCommandReceived?.Invoke(this, "DC0;");
                // Always reports powered on, whatever the radio's real state.
                return "1\n";
            case "\\chk_vfo":
                return "CHKVFO 1\n";
            // Fixed capability block returned verbatim; it does not depend on radioStatus.
            case "\\dump_state":
                return "0\n" + // protocol version
                     "2007\n" +
                     "3\n" +
                     "144000000.000000 148000000.000000 0x2e -1 -1 0x3 0\n" + //1
                     "430000000.000000 450000000.000000 0x2e -1 -1 0x3 0\n" + //2
                     "0 0 0 0 0 0 0\n" +
                     "144000000.000000 148000000.000000 0x2e 5 50 0x3 0\n" + //1
                     "430000000.000000 450000000.000000 0x2e 5 50 0x3 0\n" + //2
                     "0 0 0 0 0 0 0\n" +
                     "0x2e 50\n" +
                     "0x2e 100\n" +
                     "0x2e 1000\n" +
                     "0x2e 5000\n" +
                     "0x2e 9000\n" +
                     "0x2e 10000\n" +
                     "0x2e 12500\n" +
                     "0x2e 20000\n" +
                     "0x2e 25000\n" +
                     "0x2e 0\n" +
                     "0 0\n" +
                     "0xe 2100\n" +
                     "0x6 500\n" +
                     "0x20 12000\n" +
                     "0 0\n" +
                     "1900\n" +
                     "1900\n" +
                     "900\n" +
                     "0\n" +
                     "10\n" +
                     "10 20 30\n" +
                     "0x30020\n" +
                     "0x30020\n" +
                     "0xfffffffff7ffffff\n" +
                     "0xffffffff83ffffff\n" +
                     "0xffffffffffffffff\n" +
                     "0xffffffffffffffbf\n";
            case "\\get_lock_mode":
                return (_mainForm.radioStatus.LockMode ? "1" : "0") + "\n";
        }

        // The empty line is caught here because Substring(0, 1) below would otherwise throw.
        if (command.Length == 0)
        {
            logCallback?.Invoke($"{DateTime.UtcNow:O} | Command Parse failed for {command}");
            return "RPRT -1\n";
        }

        var cmd = command.Substring(0, 1); // these could be upper or lower case
        // Counts non-empty tokens, and this count chooses between the forms with and without a
        // leading VFO name.
        var wordCount = command.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Length;

        switch (cmd)
        {
            case "q": // exit
            case "Q":
                return "RPRT 0\n";
            // "f VFOB" also makes VFOB the current VFO. Stored frequencies are zero-padded
            // strings, so "00014074000" goes through int.Parse and is returned as "14074000". An
            // unknown VFO name gives an empty line, and with no argument any VFO other than VFOA
            // reads VFOB.
            case "f": // get vfo freq                        
                response = string.Empty;
                if (wordCount >= 2)
                {
                    _vfo = _mainForm.radioStatus.CurrVFO = command.Split(' ')[1];
                    if (_vfo == "VFOA")
                    {
                        response = int.Parse(_mainForm.radioStatus.VFOAFrequency).ToString();
                    }
                    else if (_vfo == "VFOB")
                    {
                        response = int.Parse(_mainForm.radioStatus.VFOBFrequency).ToString();
                    }
                }
                else
                {
                    _vfo = _mainForm.radioStatus.CurrVFO;
                    if (_vfo == "VFOA")
                    {
                        response = int.Parse(_mainForm.radioStatus.VFOAFrequency).ToString();
                    }
                    else
                    {
                        response = int.Parse(_mainForm.radioStatus.VFOBFrequency).ToString();
                    }
                }

                return response + "\n";

            // Same lookup as f, except that with no argument an unrecognised current VFO gives an
            // empty line.
            case "i": // get if freq
                response = string.Empty;
                if (wordCount >= 2)
                {
                    _vfo = _mainForm.radioStatus.CurrVFO = command.Split(' ')[1];
                    if (_vfo == "VFOA")
                    {
                        response = int.Parse(_mainForm.radioStatus.VFOAFrequency).ToString();
                    }
                    else if (_vfo == "VFOB")
                    {
                        response = int.Parse(_mainForm.radioStatus.VFOBFrequency).ToString();
                    }
                }
                else
                {
                    _vfo = _mainForm.radioStatus.CurrVFO;
                    if (_vfo == "VFOA")
                    {
                        response = int.Parse(_mainForm.radioStatus.VFOAFrequency).ToString();
                    }
                    else if (_vfo == "VFOB")
                    {
                        response = int.Parse(_mainForm.radioStatus.VFOBFrequency).ToString();
                    }
                }

                return response + "\n";

            // Example: "F VFOA 14074000.7" gives wordCount 3 and a long cast of 14074000,
            // formatted D11 as "00014074000", stored and sent as "FA00014074000;". A bare F parses
            // "X", fails and answers RPRT -1.
            case "F": // set vfo freq
                try
                {
                    if (wordCount >= 3)
                    {
                        _vfo = _mainForm.radioStatus.CurrVFO = command.Split(' ')[1];
                        response = command.Split(' ')[2];
                    }
                    else if (wordCount >= 2)
                    {
                        _vfo = _mainForm.radioStatus.CurrVFO;
                        response = command.Split(' ')[1];
                    }
                    else
                    {
                        _vfo = "VFOA";
                        response = "X";
                    }
                    if (double.TryParse(response, NumberStyles.Float, CultureInfo.InvariantCulture, out var freqD))
                    {
                        if (_vfo == "VFOA")
                        {
                            var vfoAFreq = ((long)freqD).ToString("D11");
                            _mainForm.radioStatus.VFOAFrequency = vfoAFreq;
                            OnCommandReceived?.Invoke(this, "FA" + vfoAFreq + ";");
                        }
                        else if (_vfo == "VFOB")
                        {
                            var vfoBFreq = ((long)freqD).ToString("D11");
                            _mainForm.radioStatus.VFOBFrequency = vfoBFreq;
                            OnCommandReceived?.Invoke(this, "FB" + vfoBFreq + ";");
                        }
                        else
                        {
                            // An unrecognised VFO name is only logged, and the command still
                            // answers RPRT 0.
                            logCallback?.Invoke($"{DateTime.UtcNow:O} | VFO name parse error for {command} == {_vfo}");
                        }
                    }
                    else
                    {
                        logCallback?.Invoke($"{DateTime.UtcNow:O} | TryParse failed for {command} == {response}");
                        return "RPRT -1\n";
                    }
                    response = "RPRT 0\n";
                }
                catch (Exception ex)
                {
                    logCallback?.Invoke($"{DateTime.UtcNow:O} | Exception: {ex.Message}");
                    goto default;
                }
                // Leaves the switch with response set to RPRT 0, which the final return sends.
                break;

            case "I": // set if freq
                try
                {
                    if (wordCount >= 3)
                    {
                        _vfo = _mainForm.radioStatus.CurrVFO = command.Split(' ')[1];
                        response = command.Split(' ')[2];
                    }
                    else
                    {
                        _vfo = _mainForm.radioStatus.CurrVFO;
                        response = command.Split(' ')[1];
                    }
                    if (double.TryParse(response, NumberStyles.Float, CultureInfo.InvariantCulture, out var freqD))
                    {
                        if (_vfo == "VFOA")
                        {
                            var vfoAFreq = ((long)freqD).ToString("D11");
                            _mainForm.radioStatus.VFOAFrequency = vfoAFreq;
                            OnCommandReceived?.Invoke(this, "FA" + vfoAFreq + ";");
                        }
                        else if (_vfo == "VFOB")
                        {
                            var vfoBFreq = ((long)freqD).ToString("D11");
                            _mainForm.radioStatus.VFOBFrequency = vfoBFreq;
                            OnCommandReceived?.Invoke(this, "FB" + vfoBFreq + ";");
                        }
                        else
                        {
                            logCallback?.Invoke($"{DateTime.UtcNow:O} | VFO name parse error for {command} == {_vfo}");
                        }
                    }
                    else
                    {
                        logCallback?.Invoke($"{DateTime.UtcNow:O} | TryParse failed for {command} == {response}");
                        return "RPRT -1\n";
                    }
                    response = "RPRT 0\n";
                }
                catch (Exception ex)
                {
                    logCallback?.Invoke($"{DateTime.UtcNow:O} | Exception: {ex.Message}");
                    goto default;
                }
                break;
            // Only KEYSPD is stored; any other level with a value is acknowledged with RPRT 0 and
            // ignored.
            case "L": // set level command
                if (wordCount >= 3)
                {
                    if (command.Split(' ')[1] == "KEYSPD")
                        _keyspd = command.Split(' ')[2];
                    return "RPRT 0\n";
                }
                else
                {
                    logCallback?.Invoke($"{DateTime.UtcNow:O} | Command Parse failed for {command}");
                    return "RPRT -1\n";
                }

            // A bare l throws on the index and the caller answers RPRT -1; levels other than
            // KEYSPD always read "15".
            case "l":
                if (command.Split(' ')[1] == "KEYSPD")
                {
                    return _keyspd + "\n";
                }
                return "15\n";
            // Four words means "M VFO MODE PASSBAND"; otherwise the second word is taken as the
            // mode. The passband is never used, and both VFOs send the same MD command after
            // storing the mode text on the chosen VFO.
            case "M": // set mode
                var modeM = string.Empty;
                var modeN = string.Empty;
                if (wordCount >= 4)
                {
                    _vfo = _mainForm.radioStatus.CurrVFO = command.Split(' ')[1];
                    modeM = command.Split(' ')[2];
                    modeN = _mainForm.GetModeNumber(modeM);
                }
                else
                {
                    _vfo = _mainForm.radioStatus.CurrVFO;
                    if (string.IsNullOrWhiteSpace(_vfo))
                        _vfo = _mainForm.radioStatus.CurrVFO = "VFOA";
                    modeM = command.Split(' ')[1];
                    modeN = _mainForm.GetModeNumber(modeM);
                }
                if (_vfo == "VFOA")
                {
                    _mainForm.radioStatus.VFOAMode = modeM;
                    OnCommandReceived?.Invoke(this, "MD" + modeN + ";");
                }
                else if (_vfo == "VFOB")
                {
                    _mainForm.radioStatus.VFOBMode = modeM;
                    OnCommandReceived?.Invoke(this, "MD" + modeN + ";");
                }
                else
                {
                    logCallback?.Invoke($"{DateTime.UtcNow:O} | Command Parse failed for {command}");
                    return "RPRT -1\n";
                }
                return "RPRT 0\n";
            // Returns only the stored mode name with no passband line, or an empty line when the
            // VFO name is unrecognised.
            case "m": // get mode commands
                var mode = string.Empty;
                if (wordCount >= 2)
                {
                    _vfo = _mainForm.radioStatus.CurrVFO = command.Split(' ')[1];
                    if (_vfo == "VFOA")
                    {
                        mode = _mainForm.radioStatus.VFOAMode;
                    }
                    else if (_vfo == "VFOB")
                    {
                        mode = _mainForm.radioStatus.VFOBMode;
                    }
                }
                else
                {
                    _vfo = _mainForm.radioStatus.CurrVFO;
                    if (_vfo == "VFOA")
                    {
                        mode = _mainForm.radioStatus.VFOAMode;
                    }
                    else if (_vfo == "VFOB")
                    {
                        mode = _mainForm.radioStatus.VFOBMode;
                    }
                }
                return mode + "\n";
            // Accepts "S VFO SPLIT TXVFO" or "S SPLIT TXVFO". Example: "S 1 VFOB" stores VFOB as
            // TXvfo, sets SplitEnabled and sends "SP1;". Any split value other than "1" turns
            // split off but is still sent as SP plus that value.
            case "S": // set the split mode
                _splitMode = string.Empty;
                if (wordCount >= 4)
                {
                    _vfo = _mainForm.radioStatus.CurrVFO = command.Split(' ')[1];
                    _splitMode = command.Split(' ')[2];
                    _txVFO = command.Split(' ')[3];
                    if (!string.IsNullOrWhiteSpace(_txVFO))
                        _mainForm.radioStatus.TXvfo = _txVFO;
                }
                else
                {
                    _splitMode = command.Split(' ')[1];
                    _txVFO = command.Split(' ')[2];
                    if (!string.IsNullOrWhiteSpace(_txVFO))
                        _mainForm.radioStatus.TXvfo = _txVFO;
                }
                _mainForm.radioStatus.SplitEnabled = _splitMode == "1";
                if (!string.IsNullOrWhiteSpace(_splitMode))
                {
                    // new split notation execute SP# with SP0 or SP1
                    OnCommandReceived?.Invoke(this, "SP" + _splitMode + ";");
                    return "RPRT 0\n";
                }
                else
                {
                    logCallback?.Invoke($"{DateTime.UtcNow:O} | Command Parse failed for {command}");
                    return "RPRT -1\n";
                }
            // Answers two lines, split flag then transmit VFO. With split off, or with no stored
            // TXvfo, the current VFO is reported as the transmitter.
            case "s": // get split state and tx vfo
                if (_mainForm.radioStatus.SplitEnabled)
                {
                    _txVFO = _mainForm.radioStatus.TXvfo;
                    if (string.IsNullOrWhiteSpace(_txVFO))
                        _txVFO = _mainForm.radioStatus.CurrVFO;
                }
                else
                {
                    _txVFO = _mainForm.radioStatus.CurrVFO;
                }
                return (_mainForm.radioStatus.SplitEnabled ? "1" : "0") + "\n" + _txVFO + "\n";
            // Accepts "T VFO PTT" or "T PTT". 0 sends RX; and 1 to 3 send TX;, while any other
            // value is stored for t but sends nothing, and RPRT 0 is returned either way.
            case "T":
                if (wordCount >= 3)
                    _ptt = command.Split(' ')[2];
                else
                    _ptt = command.Split(' ')[1];
                if (_ptt == "0")
                    OnCommandReceived?.Invoke(this, "RX;");
                else if (_ptt == "1" || _ptt == "2" || _ptt == "3")
                    OnCommandReceived?.Invoke(this, "TX;");
                return "RPRT 0\n";
            case "t":
                return _ptt + "\n";
            case "V": //set current vfo
                _vfo = _mainForm.radioStatus.CurrVFO = command.Split(' ')[1];
                // Case-insensitive, so "NONE" or "None" is also rejected.
                if (_vfo.Equals("none", StringComparison.OrdinalIgnoreCase))
                {
                    logCallback?.Invoke($"{DateTime.UtcNow:O} | Command Parse failed for {command}");
                    return "RPRT -1\n";
                }
                OnCommandReceived?.Invoke(this, "FN" + _mainForm.GetVFONumber(_vfo) + ";");
                return "RPRT 0\n";
            // An empty current VFO defaults to VFOA, and that default is written back to
            // radioStatus.
            case "v":
                _vfo = _mainForm.radioStatus.CurrVFO;
                if (string.IsNullOrWhiteSpace(_vfo))
                    _mainForm.radioStatus.CurrVFO = _vfo = "VFOA";
                return _vfo + "\n";
            // Expects "X VFO MODE PASSBAND", and a missing word throws through to RPRT -1. Any VFO
            // name other than VFOA stores the mode on VFOB. A passband of -1 keeps the previous
            // one. The command always turns split on and sends one combined string, e.g. FN, MD
            // and SP1 together.
            case "X": //set VFO and mode and passband
                _vfo = command.Split(' ')[1];
                var vfoX = _mainForm.GetVFONumber(_vfo);
                var modeX = command.Split(' ')[2];
                var modeNX = _mainForm.GetModeNumber(modeX);
                if (_vfo == "VFOA")
                    _mainForm.radioStatus.VFOAMode = modeX;
                else
                    _mainForm.radioStatus.VFOBMode = modeX;
                if (command.Split(' ')[3] != "-1")
                    _passband = command.Split(' ')[3];
                _mainForm.radioStatus.SplitEnabled = true;
                OnCommandReceived?.Invoke(this, "FN" + vfoX + ";" + "MD" + modeNX + ";" + "SP1;");
                return "RPRT 0\n";
            // Reads the mode of the last VFO named by any command and pairs it with the passband
            // stored by X.
            case "x":
                modeM = string.Empty;
                if (_vfo == "VFOA")
                {
                    modeM = _mainForm.radioStatus.VFOAMode;
                }
                else if (_vfo == "VFOB")
                {
                    modeM = _mainForm.radioStatus.VFOBMode;
                }
                return modeM + " " + _passband + "\n"; // fake passband response
            default:
                logCallback?.Invoke($"{DateTime.UtcNow:O} | Command Parse failed for {command}");
                return "RPRT -1\n";
        }
        return response;
    }
}
