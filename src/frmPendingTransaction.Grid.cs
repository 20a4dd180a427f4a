/*
 * Keeps the pending-transaction form's grids and labels current as the user pages, selects,
 * deletes and searches. The checks and deposits handlers share one pattern: commit the grid's
 * in-place editor into the bound list (lstChecks or lstDeposit), then sum the Amount of rows whose
 * IsSelected is true into a total label. Deleting a check writes placeholder values through
 * Transactions.UpdateCheck and reloads with FillChecks only if the update reports success. The
 * search buttons and Enter in the filter boxes all reload through FillChecks or FillDeposit, and
 * the case links open the focused row's case by its CaseId.
 */
using System;
using System.Windows.Forms;
using System.Data;
using System.Linq;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Repository;
using System.Collections.Generic;
using QBNeedles.Needles;
using DevExpress.XtraGrid.Columns;

namespace QBNeedles
{
    public partial class frmPendingTransaction : Form
    {
        /// <summary>
        /// Enables the paging buttons and writes the range label from the zero-based namePageIndex,
        /// nameTotalPages and the count of names on the current page.
        /// </summary>
        private void SetNameNavigation()
        {
            if (nameTotalPages > 1)
            {
                if (namePageIndex > 0)
                    btnNamePrev.Enabled = true;
                else
                    btnNamePrev.Enabled = false;

                // The current page is the last one when nameTotalPages equals namePageIndex + 1,
                // so Next is disabled there.
                if (nameTotalPages == (namePageIndex + 1))
                    btnNameNext.Enabled = false;
                else
                    btnNameNext.Enabled = true;

                // For example, with a PageSize of 50, namePageIndex 2 and 20 names loaded, the
                // label reads "Showing record No. 101 to 120".
                lblNamesTotal.Text = "Showing record No. " + ((Common.Settings.PageSize * namePageIndex) + 1).ToString() + " to " + ((Common.Settings.PageSize * namePageIndex) + lstNames.Count).ToString();
            }
            else
            {
                // With one page or none, the range always starts at 1, and a null or empty list
                // shows "No Record " instead.
                lblNamesTotal.Text = (lstNames == null || lstNames.Count == 0) ? "No Record " : "Showing record No. : 1 to " + lstNames.Count().ToString();
            }
        }

        private void chkSelectItemCheckEdit_CheckedChanged(object sender, EventArgs e)
        {
            try
            {
                // PostEditor pushes the just-toggled checkbox value into the row; without it the
                // sum below would still see the previous IsSelected value.
                gridViewChecks.PostEditor();
                gridViewChecks.CloseEditor();

                gridViewChecks.UpdateCurrentRow();
                // The sum covers the whole of lstChecks, not just visible rows. Because the
                // "###0.00" format has no group separator, 1234.5 shows as "1234.50" and an empty
                // selection shows as "0.00".
                double selectedTotal = lstChecks.Where(m => m.IsSelected == true).Sum(m => m.Amount);
                lblCheckSelectedTotalAmount.Text = "Total Amount : $" + selectedTotal.ToString("###0.00");

            }
            catch (System.Exception)
            { }
        }
        private void dptSelectItemCheckEdit_CheckedChanged(object sender, EventArgs e)
        {
            try
            {
                // Deposits follow the same commit-then-sum order as checks, so the deposit label
                // reflects the latest click.
                gridViewDeposit.PostEditor();
                gridViewDeposit.CloseEditor();
                gridViewDeposit.UpdateCurrentRow();
                double selectedDepositTotal = lstDeposit.Where(m => m.IsSelected == true).Sum(m => m.Amount);
                lblDepositSelectedTotalAmount.Text = "Total Amount : $" + selectedDepositTotal.ToString("###0.00");
            }
            catch (System.Exception)
            { }
        }


        private void btnChkDelete_ButtonClick(object sender, ButtonPressedEventArgs e)
        {
            try
            {
                // A missing ValuePaymentId becomes an empty string rather than null before it is
                // passed to UpdateCheck.
                string paymentId = gridViewChecks.GetFocusedRowCellValue("ValuePaymentId") == null ? "" : Convert.ToString(gridViewChecks.GetFocusedRowCellValue("ValuePaymentId"));
                if (MessageBox.Show("Do you want to delete selected record?", Common.ApplicationName, MessageBoxButtons.YesNo) == DialogResult.Yes)
                {
                    Cursor = Cursors.WaitCursor;
                    // The row is not removed. Its Amount is set to 0, its CheckNumber to "DELETED"
                    // and IsDeleted to true, all for the payment in the configured company.
                    var updateFields = new Dictionary<string, object>();
                    updateFields.Add("Amount", 0);
                    updateFields.Add("CheckNumber", "DELETED");
                    updateFields.Add("IsDeleted", true);
                    Transactions trans = new Transactions();
                    bool updated = trans.UpdateCheck(updateFields, paymentId, Common.Settings.QBCompanyName);
                    Cursor = Cursors.Default;
                    // The grid is reloaded only when UpdateCheck returns true, so a failed update
                    // leaves the current list on screen.
                    if (updated)
                        FillChecks();

                }
            }
            catch (Exception ex)
            {
                // Restores the cursor before reporting the exception, since the wait cursor was
                // set before the update call.
                Cursor = Cursors.Default;
                Common.ExceptionHandler(ex);
            }
        }
        private void gridViewChecks_SelectionChanged(object sender, DevExpress.Data.SelectionChangedEventArgs e)
        {
            try
            {
                gridViewChecks.PostEditor();
                gridViewChecks.CloseEditor();

                gridViewChecks.UpdateCurrentRow();
                // Selection changes recompute the same total as the checkbox handler, after
                // committing the edit.
                double selectedTotal = lstChecks.Where(m => m.IsSelected == true).Sum(m => m.Amount);
                lblCheckSelectedTotalAmount.Text = "Total Amount : $" + selectedTotal.ToString("###0.00");
            }
            catch (System.Exception)
            { }
        }
        private void gridViewDeposit_SelectionChanged(object sender, DevExpress.Data.SelectionChangedEventArgs e)
        {
            try
            {
                gridViewDeposit.PostEditor();
                gridViewDeposit.CloseEditor();

                gridViewDeposit.UpdateCurrentRow();
                double selectedDepositTotal = lstDeposit.Where(m => m.IsSelected == true).Sum(m => m.Amount);
                lblDepositSelectedTotalAmount.Text = "Total Amount : $" + selectedDepositTotal.ToString("###0.00");
            }
            catch (System.Exception)
            { }
        }




        private void chkCaseHyperLink_Click(object sender, EventArgs e)
        {
            try
            {
                DevExpress.XtraEditors.HyperLinkEdit hyperLink = sender as DevExpress.XtraEditors.HyperLinkEdit;
                if (hyperLink != null)
                {
                    // GetFocusedDataSourceRowIndex returns the position in the data source rather
                    // than in the view, so indexing lstChecks stays correct when the grid is
                    // sorted or filtered.
                    int rowIndex = gridViewChecks.GetFocusedDataSourceRowIndex();
                    MdlCheckView checkView = lstChecks[rowIndex];
                    // Process.Start hands the case address, with the row's CaseId appended, to the
                    // shell, which opens it in the default handler.
                    System.Diagnostics.Process.Start("https://cloud.needles.com/case/id," + checkView.CaseId);
                }
            }
            catch (System.Exception) { }
        }

        private void DptCaseHyperLink_Click(object sender, EventArgs e)
        {
            try
            {
                DevExpress.XtraEditors.HyperLinkEdit hyperLink = sender as DevExpress.XtraEditors.HyperLinkEdit;
                if (hyperLink != null)
                {
                    int rowIndex = gridViewDeposit.GetFocusedDataSourceRowIndex();
                    MdlDepositView depositView = lstDeposit[rowIndex];
                    System.Diagnostics.Process.Start("https://cloud.needles.com/case/id," + depositView.CaseId);
                }
            }
            catch (System.Exception) { }

        }



        private void btnSearchChecks_Click(object sender, EventArgs e)
        {
            FillChecks();
        }

        private void txtChkFilter_KeyDown(object sender, KeyEventArgs e)
        {
            // Only the Enter key runs the search. Other keys just edit the filter text.
            if (e.KeyCode == Keys.Enter)
            {
                FillChecks();
            }
        }

        private void btnDepositSearch_Click(object sender, EventArgs e)
        {
            FillDeposit();
        }

        private void txtDptFilter_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Enter)
            {
                FillDeposit();
            }
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            // Container-owned components are released only on an explicit dispose, not during
            // finalization.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
