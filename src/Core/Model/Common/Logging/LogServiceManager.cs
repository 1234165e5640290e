/*
 * Persists client log records as one JSON line each in a device-data file and hands them out in
 * batches for sending. Initialize sets the file paths and loads saved counters. LogRecord then
 * appends records, AcquireLogs reads the main file and marks a send in progress, and Release ends
 * it, optionally deleting the sent file, before moving records written meanwhile to a temporary
 * file into the main file. All file work takes one static lock. After writes, the main file is
 * trimmed past a size cap and the counters are saved to an info file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using System.Threading;
using Assets.Core.Dependencies.Build;
using Assets.Core.Dependencies.Helpers;
using Assets.Core.Dependencies.Logging;
using Assets.Core.Model.Common.Logging.Records;
using Json;

namespace Assets.Core.Model.Common.Logging
{
  public class LogServiceManager
  {
    #region Constants

    /// <summary>
    /// 1 MiB. Once the main file reaches this size, TryShrink drops the oldest tenth of its lines.
    /// </summary>
    const long MaxFileSize = 1 * 1024 * 1024;

    #endregion

    #region Constructors and Destructors

    public LogServiceManager()
    {
    }

    #endregion

    #region Static Fields

    static readonly ILog Log = LogManager.GetLogger (MethodBase.GetCurrentMethod ().DeclaringType);

    /// <summary>
    /// Static, so every instance shares one lock even though file paths are per instance.
    /// </summary>
    static readonly object SyncObject = new object();

    #endregion

    #region Instance Fields

    string _logsFilePath;

    string _tempLogsFilePath;

    string _infoFilePath;

    bool _logsSending;

    /// <summary>
    /// 1 while the network is reachable and 0 during an outage. It is an int so Interlocked can
    /// flip it.
    /// </summary>
    int _networkAvailable;

    long _lastRecordId;

    #endregion

    #region Public Properties

    /// <summary>
    /// The earliest record kept since the logs were last removed. It is only cleared by RemoveLogs
    /// and is not updated when TryShrink drops lines.
    /// </summary>
    public ClientLogRecord RecordFirst { get; private set; }

    public int RecordsSkipped { get; private set; }

    #endregion

    #region Public Methods

    public void Initialize()
    {
      _logsFilePath = Path.Combine (DeviceManager.GetDeviceDataFolder (), "logs.dat");
      _infoFilePath = Path.Combine (DeviceManager.GetDeviceDataFolder (), "logsInfo.dat");
      _tempLogsFilePath = Path.Combine (DeviceManager.GetDeviceDataFolder (), "tempLogs.dat");

      _networkAvailable = 1;

      LoadInfo ();
    }

    public void LogStartNetworkUnreachable()
    {
      // Only the call that changes 1 to 0 logs an outage start, so repeated reports of one outage
      // log once. LogEndNetworkUnreachable does the reverse.
      if (Interlocked.CompareExchange (ref _networkAvailable, 0, 1) != 1)
        return;

      LogRecord (ClientLogRecord.FromNetworkErrorStart (GetCurrentTime ()));
    }

    public void LogEndNetworkUnreachable()
    {
      if (Interlocked.CompareExchange (ref _networkAvailable, 1, 0) != 0)
        return;

      LogRecord (ClientLogRecord.FromNetworkErrorEnd (GetCurrentTime ()));
    }

    public void LogRecord(ClientLogRecord record)
    {
      if (AppModel.Settings.LogService == null || !AppModel.Settings.LogService.IsEnabled)
        return;

      try
      {
        lock (SyncObject)
        {
          // Build
          BuildRecord (record);

          // First
          if (RecordFirst == null)
            RecordFirst = record;

          // Define File
          var fileName = _logsFilePath;
          // While a batch is out for sending, or before the model is active, records go to the
          // temp file so the main file stays unchanged. FlushLogs merges them later.
          if (_logsSending || !AppModel.IsActive)
          {
            fileName = _tempLogsFilePath;
            Log.Info ("Log is sending or model not active. Log will be writed in temp file.");
          }

          // Write
          using (var fs = File.Open (fileName, FileMode.Append))
          using (var writer = new StreamWriter (fs, Encoding.UTF8))
            writer.WriteLine (record.ToJsonStr ());

          // Shrink
          TryShrink ();

          // Save
          SaveInfo ();
        }
      }
      catch (Exception ex)
      {
        // Failures are logged and swallowed, so the record is lost.
        Log.Error ("LogRecord() exception", ex);
      }
    }

    public List<ClientLogRecord> AcquireLogs()
    {
      if (!AppModel.Settings.LogService.IsEnabled)
        return null;

      try
      {
        lock (SyncObject)
        {
          // Read Logs
          if (!File.Exists (_logsFilePath))
            return null;

          // Is busy?
          if (_logsSending)
          {
            Log.Info ("Log is sending. Null will be reterned.");
            return null;
          }

          var list = new List<ClientLogRecord> ();

          // Each line is parsed as one record. A line that fails to parse ends up in the catch and
          // makes the whole call return null.
          using (var fs = File.Open (_logsFilePath, FileMode.Open))
          using (var reader = new StreamReader (fs))
          {
            string line;
            while ((line = reader.ReadLine ()) != null)
              list.Add (line.FromJsonStr<ClientLogRecord> ());
          }

          if (list.Count == 0)
            return null;

          // Marks the batch as taken. Until Release, further AcquireLogs calls return null and new
          // records go to the temp file, so each non-null result must be followed by Release.
          _logsSending = true;

          return list;
        }
      }
      catch (Exception ex)
      {
        Log.Error ("GetLogs() exception", ex);
        return null;
      }
    }

    /// <summary>
    /// Release(true) deletes the main file and resets RecordFirst and RecordsSkipped.
    /// Release(false) keeps the file, so the same records are acquired again. Either way, temp-file
    /// records are then appended by FlushLogs.
    /// </summary>
    public void Release(bool removeLogs)
    {
      if (!AppModel.Settings.LogService.IsEnabled)
        return;

      lock (SyncObject)
      {
        // Clear
        _logsSending = false;

        if (removeLogs)
        {
          // Remove
          RemoveLogs ();
        }

        // Move all records from temp file to main file
        FlushLogs ();
      }
    }

    void RemoveLogs()
    {
      try
      {
        RecordFirst = null;
        RecordsSkipped = 0;
        File.Delete (_logsFilePath);
      }
      catch (Exception ex)
      {
        Log.Error ("SendLogs() exception", ex);
      }
    }

    public void FlushLogs()
    {
      // Records stay in the temp file until the model is active.
      if (!AppModel.IsActive || !AppModel.Settings.LogService.IsEnabled)
        return;

      try
      {
        lock (SyncObject)
        {
          // Check File Exists
          if (!File.Exists (_tempLogsFilePath))
            return;

          // Copy to Main File
          var count = 0;
          using (var fsSource = File.Open (_tempLogsFilePath, FileMode.Open))
          using (var fsDest = File.Open (_logsFilePath, FileMode.Append))
          using (var reader = new StreamReader (fsSource, Encoding.UTF8))
          using (var writer = new StreamWriter (fsDest, Encoding.UTF8))
          {
            string line;
            while ((line = reader.ReadLine ()) != null)
            {
              // Records written before the model was active got no Id in BuildRecord, so they get
              // one here from the same counter.
              var record = line.FromJsonStr<ClientLogRecord> ();

              // Set Record Id
              if (record.Id == null)
                record.Id = BuildLogId ();

              if (record.UserSocialId == null && AppModel.Settings.SocialUser != null)
                record.UserSocialId = AppModel.Settings.SocialUser.Data.SocialId;

              // Set first log record
              if (RecordFirst == null)
                RecordFirst = record;

              writer.WriteLine (record.ToJsonStr ());

              count++;
            }
          }

          // Delete Temporary
          File.Delete (_tempLogsFilePath);

          Log.InfoFormat ("Logs moved from temp file. [Count = {0}]", count);

          // Shrink
          TryShrink ();

          // Save
          SaveInfo ();
        }
      }
      catch (Exception ex)
      {
        Log.Error ("LogRecordS() exception", ex);
      }
    }

    void LoadInfo()
    {
      try
      {
        if (!File.Exists (_infoFilePath))
          return;

        var info = File.ReadAllText (_infoFilePath).FromJsonStr<Info> ();
        RecordFirst = info.RecordFirst;
        RecordsSkipped = info.RecordsSkipped;
        _lastRecordId = info.LastRecordId;
      }
      catch (Exception ex)
      {
        Log.Error ("LoadInfo() exception", ex);
      }
    }

    void SaveInfo()
    {
      try
      {
        var info = new Info
        {
          RecordFirst = RecordFirst,
          RecordsSkipped = RecordsSkipped,
          LastRecordId = _lastRecordId,
        };

        File.WriteAllText (_infoFilePath, info.ToJsonStr ());
      }
      catch (Exception ex)
      {
        Log.Error ("SaveInfo() exception", ex);
      }
    }

    void TryShrink()
    {
      if (!File.Exists (_logsFilePath))
        return;

      var fileInfo = new FileInfo (_logsFilePath);
      // Files under the cap are left alone.
      if (fileInfo.Length < MaxFileSize)
        return;

      var lines = File.ReadAllLines (_logsFilePath);
      var skipCount = lines.Length / 10;

      using (var fsDest = File.Create (_logsFilePath))
      using (var writer = new StreamWriter (fsDest, Encoding.UTF8))
      {
        for (var i = skipCount; i < lines.Length; i++)
          writer.WriteLine (lines[i]);
      }

      RecordsSkipped += skipCount;

      Log.InfoFormat ("Logs shrinked. [Count = {0}]", skipCount);
    }

    void BuildRecord(ClientLogRecord record)
    {
      // Set Server Time
      record.Time = GetCurrentTime ();

      // Only if the model is active
      if (AppModel.IsActive)
      {
        record.Id             = BuildLogId ();
        record.UserId         = AppModel.UserId;
        if (AppModel.Settings.SocialUser != null)
          record.UserSocialId = AppModel.Settings.SocialUser.Data.SocialId;
      }
    }

    string BuildLogId()
    {
      // Joins application id, cluster id, user id and a counter with underscores. For example, app
      // "A", cluster 2, user 7 and counter 41 give "A_2_7_41", leaving the counter at 42. The
      // counter is persisted by SaveInfo, so ids keep rising across restarts.
      return string.Format ("{0}_{1}_{2}_{3}", BuildSettings.ApplicationId, AppModel.Settings.GameServer.Cluster.Id, AppModel.UserId, _lastRecordId++);
    }

    static DateTime GetCurrentTime()
    {
      // Uses server time when the model is active and device UTC otherwise.
      return !AppModel.IsActive ? DateTime.UtcNow : AppModel.ServerTime.UtcNow;
    }

    #endregion

    #region Nested Types

    /// <summary>
    /// The short JSON names "t", "c" and "l" are the info file format, so renaming them stops
    /// existing files from reading back as before.
    /// </summary>
    class Info
    {
      #region Fields

      [JsonAttribute("t")]
      public ClientLogRecord RecordFirst;

      [JsonAttribute("c")]
      public int RecordsSkipped;

      [JsonAttribute("l")]
      public long LastRecordId;

      #endregion
    }

    #endregion
  }
}
