/*
 * Supplies Crystal Reports cache settings for the ReceiptCustom_DO report: it reports itself
 * cacheable with the default timeout and no shared database logon. CreateReport builds a fresh
 * report that carries this component's Site. The property setters discard whatever is assigned, so
 * each getter keeps returning its fixed value.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using CrystalDecisions.CrystalReports.Engine;
using CrystalDecisions.ReportSource;
using CrystalDecisions.Shared;

namespace MelbeZa
{
	[ToolboxBitmap(typeof(ExportOptions), "report.bmp")]
	public class CachedReceiptCustom_DO : Component, ICachedReport
	{
		public CachedReceiptCustom_DO()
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
				return (CachedReportConstants.DEFAULT_TIMEOUT);
			}
			set
			{
			}
		}

		public virtual ReportDocument CreateReport()
		{
			ReceiptCustom_DO rpt = new ReceiptCustom_DO();
			rpt.Site = Site;
			return rpt;
		}

		public virtual string GetCustomizedCacheKey(RequestContext request)
		{
			// Returns null for every request, and the request argument is never read.
			string key = null;
			return(key);
		}

	}

}
