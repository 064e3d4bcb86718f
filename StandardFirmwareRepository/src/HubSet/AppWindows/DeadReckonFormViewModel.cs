/*
 * Drives a dead-reckoning calibration window. It subscribes to trace records from the display port
 * and copies the fields of "INFO" sentences into live RPM and speed properties. The user captures
 * those readings into a speed table kept in RPM order. LoadConfig fills the table and threshold
 * from a configuration's application data block and keeps that configuration. Save encodes them
 * back into the same block and flags the configuration as needing saving.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Reactive.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using FirmwareRepository.Applications.DeadReckon;
using nHubLib;
using nHubLib.Utilities;

namespace HubSet.AppWindows;

public sealed class DeadReckonFormViewModel : INotifyPropertyChanged, IDisposable
{
    private readonly IContext _uiContext;
    private readonly IDisposable _traceSubscription;
    private SystemConfiguration _systemConfig = new();
    public DelegateCommand ClearAllCommand { get; set; }
    public DelegateCommand SaveCommand { get; set; }
    public DelegateCommand AddPointCommand { get; set; }
    public DelegateCommand RemovePointCommand { get; set; }
    public int EngineRpm { get; set; }
    public float GpsSpeed { get; set; }
    public float LogSpeed { get; set; }
    public float EstimatedSpeed { get; set; }
    public ObservableCollection<MapEntry> SpeedTable { get; } = [];
    public int SelectedPointIndex { get; set; }

    public DeadReckonFormViewModel(IContext uiContext)
    {
        _uiContext                          =   uiContext;
        ClearAllCommand                     =   new (ClearAll);
        SaveCommand                         =   new (Save);
        AddPointCommand                     =   new (AddPoint);
        // The command is enabled only while the selection lies inside the table, so a selection of
        // -1 disables it.
        RemovePointCommand                  =   new (RemovePoint, () => SelectedPointIndex >= 0 && SelectedPointIndex < SpeedTable.Count);
        nHubDevice device                   =   new(_uiContext.ConnectionManager);
        var uiSynchronizer                  =   SynchronizationContext.Current;
        // The context current at construction is handed to ObserveOn, so NewTrace and its property
        // notifications run on that context.
        _traceSubscription                  =   device.ListenToTrace(PortIndex.Display).ObserveOn(uiSynchronizer!).Subscribe(NewTrace);
    }

    private void RemovePoint()
    {
        // The bounds are checked again because the method can still run when the selection is out
        // of range.
        if (SelectedPointIndex >= 0 && SelectedPointIndex < SpeedTable.Count)
        {
            SpeedTable.RemoveAt(SelectedPointIndex);
        }
    }

    private void NewTrace(nHubLib.Trace.ITraceRecord record)
    {
        NmeaSentence?   sentence    =   record.AsMessage as NmeaSentence;
        // Records that are not NMEA sentences give null here, fail the comparison and are ignored.
        if (sentence?.MessageType == "INFO")
        {
            EngineRpm                   =   sentence.SafeIntToken(1);
            GpsSpeed                    =   (float)sentence.SafeDoubleToken(2);
            LogSpeed                    =   (float)sentence.SafeDoubleToken(3);
            EstimatedSpeed              =   (float)sentence.SafeDoubleToken(4);
            // The auto-property setters raise no events, so the view sees these values only
            // through these explicit notifications.
            OnPropertyChanged(nameof(EngineRpm));
            OnPropertyChanged(nameof(GpsSpeed));
            OnPropertyChanged(nameof(LogSpeed));
            OnPropertyChanged(nameof(EstimatedSpeed));
        }
    }

    private void AddPoint()
    {
        // Insert the current values into the speed table. The list is kept ordered by RPM,
        // so the new point is inserted before the first entry whose RPM is not less than
        // the current engine speed.
        if (SpeedTable.Count < 48)
        {
            // At 48 entries nothing is added. For example, with table RPMs 1000, 2000, 3000 and
            // EngineRpm 2000, the scan stops at index 1, so the new point goes before the existing
            // 2000 entry.
            int insertionIndex                   =   0;
            while (insertionIndex < SpeedTable.Count && SpeedTable[insertionIndex].Rpm < EngineRpm)
            {
                insertionIndex++;
            }
            // The GPS speed, not the log or estimated speed, is recorded against the current RPM.
            SpeedTable.Insert(insertionIndex, new MapEntry { Rpm = EngineRpm, SpeedKnots = GpsSpeed });
        }
    }

    private void Save()
    {
        DeadReckonConfig config       =   new()
        {
            LogThreshold                =   LogThreshold
        };
        config.ImportSpeedMap(SpeedTable);
        // This overwrites the block of the configuration last given to LoadConfig, or of a new one
        // if none was loaded.
        _systemConfig.ApplicationDataBlock  =   config.MakeBinary();
        _uiContext.ConfigNeedsSaving        =   true;
    }

    private void ClearAll()
    {
        SpeedTable.Clear();
    }

    public float LogThreshold { get; set; }

    public event PropertyChangedEventHandler? PropertyChanged;

    private void OnPropertyChanged([CallerMemberName] string? propertyName = null)
        => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

    public void LoadConfig(SystemConfiguration config)
    {
        _systemConfig               =   config;
        DeadReckonConfig deadReckonConfig =   new (config.ApplicationDataBlock);
        LogThreshold                =   deadReckonConfig.LogThreshold;
        OnPropertyChanged(nameof(LogThreshold));
        // Entries are appended without clearing the table, so loading twice keeps the earlier
        // rows; entries failing IsValid are skipped.
        foreach (var mapEntry in deadReckonConfig.SpeedMap)
        {
            if (mapEntry.IsValid)
            {
                this.SpeedTable.Add(mapEntry);
            }
        }
    }

    public void Dispose()
    {
        _traceSubscription.Dispose();
    }

}
