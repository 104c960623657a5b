/*
 * Wraps the ReceiptCustom report as a designer component for Crystal Reports' report cache. It
 * reports the report as cacheable with the default timeout and no shared database logon, and
 * creates a new ReceiptCustom on request. Every property setter discards the assigned value, so
 * these settings cannot be changed.
 */
using CrystalDecisions.CrystalReports.Engine;
using CrystalDecisions.ReportSource;
using CrystalDecisions.Shared;
using System;
using System.ComponentModel;
using System.Drawing;

namespace MelbeZa
{
    [ToolboxBitmap(typeof(ExportOptions), "report.bmp")]
    public class CachedReceiptCustom : Component, ICachedReport
    {
        public CachedReceiptCustom()
        {
        }
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public virtual bool IsCacheable
        {
            get
            {
                return true;
            }
            set
            {
            }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public virtual bool ShareDBLogonInfo
        {
            get
            {
                return false;
            }
            set
            {
            }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public virtual TimeSpan CacheTimeOut
        {
            get
            {
                return CachedReportConstants.DEFAULT_TIMEOUT;
            }
            set
            {
            }
        }

        /// <summary>
        /// Each call builds a new ReceiptCustom and passes it this component's Site, so the report
        /// sits in the same container context as this component.
        /// </summary>
        public virtual ReportDocument CreateReport()
        {
            ReceiptCustom rpt = new ReceiptCustom();
            ((Component)rpt).Site = base.Site;
            return rpt;
        }

        /// <summary>
        /// Returns null, so no request-specific cache key is supplied.
        /// </summary>
        public virtual String GetCustomizedCacheKey(RequestContext request)
        {
            String key;
            key = null;
            return key;
        }
    }
}
