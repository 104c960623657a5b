/*
 * Shows a sales order in a Crystal Reports viewer once the window has loaded. LoadReport converts
 * the order to a DataSet and picks ReceiptCustom.rpt or ReceiptCustom_DO.rpt from the flag passed
 * to the constructor. It writes the DataSet with its schema as XML to the custom-data path, then
 * binds the DataSet to the report and hands it to the viewer. Any exception along the way is shown
 * in a message box instead of propagating.
 */
using CrystalDecisions.CrystalReports.Engine;
using Newtonsoft.Json;
using MelbeZa.Data;
using MelbeZa.Model.db;
using MelbeZa.Model.report;
using MelbeZa.ViewModel;
using SAPBusinessObjects.WPF.Viewer;
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;

namespace MelbeZa
{
    /// <summary>
    /// Interaction logic for CustomReceiptWindow.xaml
    /// </summary>
    public partial class CustomReceiptWindow : Window
    {
        SalesOrder SalesOrder;
        bool IsReceipt = false;

        public CustomReceiptWindow(SalesOrder salesOrder, bool isReceipt)
        {
            InitializeComponent();
            this.SalesOrder = salesOrder;
            IsReceipt = isReceipt;
            reportViewer.Owner = this;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            LoadReport();
        }

        private void LoadReport()
        {
            try
            {
                string pathCustomReport = DataCustomReport.PathCustomData();
                // An empty path stops loading before any data conversion or report file access.
                if (pathCustomReport == "") {
                    MessageBox.Show("Failed Read Custom Data");
                    return;
                }
                DataSet ds = DataAccess.Instance.ConvertSalesOrderToDataSet(DataAccess.Instance.Store,SalesOrder);
                ReportDocument reportDoc = new ReportDocument();

                string pathReport = "";
                if (IsReceipt)
                {
                    // The report file is read from the application's base directory, so it must be
                    // deployed beside the executable.
                    pathReport = System.AppDomain.CurrentDomain.BaseDirectory + "\\ReceiptCustom.rpt";
                }
                else
                {
                    pathReport = System.AppDomain.CurrentDomain.BaseDirectory + "\\ReceiptCustom_DO.rpt";
                }
                
                reportDoc.Load(pathReport);

                // XmlWriteMode.WriteSchema stores the table and column definitions in the file
                // together with the rows.
                ds.WriteXml(pathCustomReport, XmlWriteMode.WriteSchema);
                reportDoc.SetDataSource(ds);

                reportViewer.ToggleSidePanel = Constants.SidePanelKind.None;
                reportViewer.ViewerCore.ReportSource = reportDoc;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
    }
}
