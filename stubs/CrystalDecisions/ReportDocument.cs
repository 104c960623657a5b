// Stand-in for Crystal Reports' engine (CrystalDecisions), a Windows-only report renderer that no registry serves.
// A plain stand-in: a ReportDocument keeps the report file it is loaded from and the data set it is given, for the
// viewer stand-in to show; it does not read or render the .rpt layout.
using System;
using System.ComponentModel;
using System.Data;
using System.Runtime.CompilerServices;
using CrystalDecisions.Shared;

[assembly: InternalsVisibleTo("SAPBusinessObjects.WPF.Viewer")]

namespace CrystalDecisions.CrystalReports.Engine {
    public class ReportDocument : Component {
        internal string FileName { get; private set; }

        internal DataSet DataSource { get; private set; }

        public void Load(string filename) {
            FileName = filename;
        }

        public void SetDataSource(DataSet dataSet) {
            DataSource = dataSet;
        }
    }
}

namespace CrystalDecisions.ReportSource {
    public interface ICachedReport {
        bool IsCacheable { get; set; }

        bool ShareDBLogonInfo { get; set; }

        TimeSpan CacheTimeOut { get; set; }

        CrystalReports.Engine.ReportDocument CreateReport();

        string GetCustomizedCacheKey(RequestContext request);
    }

    public static class CachedReportConstants {
        public static readonly TimeSpan DEFAULT_TIMEOUT = TimeSpan.FromHours(6);
    }
}

namespace CrystalDecisions.Shared {
    public class RequestContext {
    }

    public class ExportOptions {
    }
}
