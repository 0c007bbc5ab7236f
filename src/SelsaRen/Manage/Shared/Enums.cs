using System;

namespace SelsaRen.Manage.Shared
{
    public enum BackupType
    {
        Undefined,
        Full,
        Differential,
        TransactionLog
    }

    public enum BackupComponent
    {
        Database,
        Files
    }

    /// <summary>
    /// Compression of a backup; ServerDefault leaves it to the server's setting.
    /// </summary>
    public enum BackupCompression
    {
        ServerDefault,
        Compress,
        NoCompress
    }

    public enum EncryptionAlghoritm
    {
        Aes128,
        Aes192,
        Aes256,
        TripleDes3Key
    }

    public enum EncryptorType
    {
        ServerCertificate,
        Asymmetric
    }

    /// <summary>
    /// Where a restore finds its backups: by scanning folders, or in the files named.
    /// </summary>
    public enum RestoreFrom
    {
        FolderScan,
        SpecificBackup
    }

    public enum PatternRestoreType
    {
        All,
        LatestFullDiff,
        LatestFullDiffTlog
    }

    public enum RecoveryOptions
    {
        Recovery,
        NoRecovery,
        STANDBY
    }

    public enum MonthlySegment
    {
        None,
        First,
        Second,
        Third,
        Fourth,
        Last
    }

    [Flags]
    public enum WeekDay
    {
        None = 0,
        Monday = 1,
        Tuesday = 2,
        Wednesday = 4,
        Thursday = 8,
        Friday = 16,
        Saturday = 32,
        Sunday = 64
    }

    /// <summary>
    /// Events a backup console notification is sent on.
    /// </summary>
    public enum NotifyEvents
    {
        OnSuccess,
        OnFailure
    }

    public enum AlertStatus
    {
        Success,
        Failure,
        InProgress
    }
}
