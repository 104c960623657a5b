// Stand-in for the Crystal Reports WPF viewer (SAPBusinessObjects.WPF.Viewer.CrystalReportsViewer), which no
// registry serves. A plain stand-in, as Crystal is a Windows-only renderer: it shows the report's file name and
// each table of the report's data source in a plain grid.
using System.Data;
using System.Windows;
using System.Windows.Controls;
using CrystalDecisions.CrystalReports.Engine;

namespace SAPBusinessObjects.WPF.Viewer {
    public static class Constants {
        public enum SidePanelKind { None }
    }

    public class CrystalReportsViewer : ContentControl {
        public CrystalReportsViewer() {
            ViewerCore = new ViewerCore(this);
        }

        public Window Owner { get; set; }

        public Constants.SidePanelKind ToggleSidePanel { get; set; }

        public ViewerCore ViewerCore { get; }

        internal void Show(ReportDocument report) {
            var page = new StackPanel();
            page.Children.Add(new TextBlock { Text = report?.FileName, Margin = new Thickness(8) });
            if (report?.DataSource != null) {
                foreach (DataTable table in report.DataSource.Tables) {
                    page.Children.Add(new TextBlock { Text = table.TableName, FontWeight = FontWeights.Bold, Margin = new Thickness(8, 8, 8, 0) });
                    page.Children.Add(new DataGrid { ItemsSource = table.DefaultView, IsReadOnly = true, Margin = new Thickness(8) });
                }
            }
            Content = new ScrollViewer { Content = page };
        }
    }

    public class ViewerCore {
        private readonly CrystalReportsViewer viewer;
        private object reportSource;

        internal ViewerCore(CrystalReportsViewer viewer) {
            this.viewer = viewer;
        }

        public object ReportSource {
            get => reportSource;
            set {
                reportSource = value;
                viewer.Show(value as ReportDocument);
            }
        }
    }
}
