// Stand-in for the navigation suite's trace logging (Torrimex.Navsuite.Logging and
// Torrimex.Navsuite.TraceLoggingFilters): named filters that pass messages at or above their level
// to System.Diagnostics.Trace.
using System.Diagnostics;
using Torrimex.Navsuite.Common;

namespace Torrimex.Navsuite.Logging
{
    /// <summary>
    /// A named trace filter. Messages more detailed than the level in setting NAVSUITE_TRACE_LEVEL
    /// (default Warning) are dropped.
    /// </summary>
    public class TraceLogFilter
    {
        private static readonly TraceLogFilter _default = new TraceLogFilter("Default");
        private readonly string _name;

        public TraceLogFilter(string prName)
        {
            _name = prName;
        }

        public static TraceLogFilter Default
        {
            get { return _default; }
        }

        public void WriteLine(TraceLevel prLevel, string prMessage)
        {
            TraceLevel _level = (TraceLevel)System.Enum.Parse(typeof(TraceLevel), AppSettingsHelper.GetSetting("NAVSUITE_TRACE_LEVEL", "Warning"), true);
            if (prLevel != TraceLevel.Off && prLevel <= _level)
            {
                Trace.WriteLine(prLevel + " " + _name + ": " + prMessage);
            }
        }
    }
}

namespace Torrimex.Navsuite.TraceLoggingFilters
{
    using Torrimex.Navsuite.Logging;

    public static class TraceLogFilters
    {
        public static readonly TraceLogFilter SounderController = new TraceLogFilter("SounderController");
        public static readonly TraceLogFilter SounderAutoRange = new TraceLogFilter("SounderAutoRange");
        public static readonly TraceLogFilter SounderUDPLogger = new TraceLogFilter("SounderUDPLogger");
    }
}

namespace Torrimex.Toolkit.ExceptionManagement
{
    using System;

    public static class ExceptionManager
    {
        /// <summary>
        /// Writes the exception, with its inner exceptions, to the trace.
        /// </summary>
        public static void Publish(Exception prException)
        {
            Trace.WriteLine("Exception: " + prException);
        }
    }
}

namespace Torrimex.Toolkit.LanguageTranslation
{
    /// <summary>
    /// Translation: this stand-in has English only, so a text is its own translation.
    /// </summary>
    public static class LT
    {
        public static string Get(string prText)
        {
            return prText;
        }
    }
}

namespace Torrimex.Toolkit.DisposableBase
{
    using System;

    /// <summary>
    /// IDisposable with the usual pattern: Dispose(true) once from Dispose, Dispose(false) from
    /// the finalizer.
    /// </summary>
    public abstract class DisposableBase : IDisposable
    {
        ~DisposableBase()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
        }
    }
}

namespace Torrimex.Navsuite.SingletonManagement
{
    using System;
    using System.Collections.Generic;

    public enum InstantiationState
    {
        InProgress,
        Complete
    }

    /// <summary>
    /// Records which singletons are being built, and refuses a singleton that starts building again
    /// while it is still in progress (a construction cycle).
    /// </summary>
    public static class SingletonRegistry
    {
        private static readonly Dictionary<Type, InstantiationState> _states = new Dictionary<Type, InstantiationState>();

        public static void SetInstantiationState(Type prType, InstantiationState prState)
        {
            lock (_states)
            {
                InstantiationState _current;
                if (prState == InstantiationState.InProgress && _states.TryGetValue(prType, out _current) && _current == InstantiationState.InProgress)
                {
                    throw new InvalidOperationException("Singleton " + prType.FullName + " is already being built");
                }
                _states[prType] = prState;
            }
        }
    }
}
