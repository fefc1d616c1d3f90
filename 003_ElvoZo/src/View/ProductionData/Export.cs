/*
 * Collects CSV export options in a dialog and writes production rows to the chosen file on a
 * background worker. A click on the export button validates the choices, sets Mode, the line
 * template and the header line, then shows the save dialog and passes its answer through
 * DialogResult. The caller then hands the rows to Save, which starts the worker. bg_DoWork writes
 * one line per row, and progress and the final result come back through the worker events. The
 * form is disposed as soon as the worker completes, because of a second completion handler wired
 * in InitializeComponent.
 */
using System;
using System.ComponentModel;
using System.Text;
using System.Windows.Forms;
using System.IO;
using Npgsql;

namespace ElvoZo.View.ProductionData {
    public partial class Export : Form {
        /// <summary>
        /// Stays -1 until a click on the export button picks a kind: 1 for periods, 2 for products.
        /// </summary>
        public int Mode { get; private set; }
        public string FileName {
            get { return save.FileName; }
        }
        private bool addheaders;
        private string format, decsep = ".", separator = ",", firstcol = "",
                       headers = "\"Data\",\"{0}\",\"Zdane\",\"Ilość\",\"Cel\"";



        public Export(int periods, int products) {
            InitializeComponent();
            Mode = -1;
            // The assignment inside the condition enables the option only for a positive count and
            // then appends that count to its label, so a zero count leaves it disabled and
            // unlabelled.
            if ((rperiods.Enabled = periods > 0)) rperiods.Text += " (" + periods + " przedziałów)";
            if ((rproducts.Enabled = products > 0)) rproducts.Text += " (" + products + " produktów)";
        }

        private void bsave_Click(object sender, EventArgs e) {
            // Each failed check shows a message and returns before any field changes, so the save
            // dialog does not open with incomplete choices.
            if (!rperiods.Checked && !rproducts.Checked) {
                MessageBox.Show("Nie wybrano Danych Produkcyjnych do eksportu.", "Nie wybrano danych do eksportu", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                return;
            } else if (string.IsNullOrEmpty(tseparator.Text)) {
                MessageBox.Show("Nie podano separatora kolumn dla pliku CSV.", "Nie podano separatora kolumn", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                return;
            } else if (string.IsNullOrEmpty(tdecimal.Text)) {
                MessageBox.Show("Nie podano separatora części ułamkowej.", "Nie podano separatora dziesiętnego", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                return;
            }
            if (rperiods.Checked) {
                firstcol = "Przedział";
                Mode = 1;
            } else if (rproducts.Checked) {
                firstcol = "Produkt";
                Mode = 2;
            }
            addheaders = cheaders.Checked;
            decsep = tdecimal.Text;
            // Column 0 carries the date unquoted and column 1 the parameter always quoted; the
            // checkbox decides whether the counts and the target get quotes too.
            if (cquotes.Checked) format = "{0},\"{1}\",\"{2}\",\"{3}\",\"{4}\"";
            else format = "{0},\"{1}\",{2},{3},{4}";
            // On the first change separator is still a comma, so both comma-based templates get
            // the chosen character: with ";" the unquoted template becomes {0};"{1}";{2};{3};{4}.
            // Afterwards separator holds the character last applied to headers.
            if (tseparator.Text != separator) {
                format = format.Replace(separator, tseparator.Text);
                headers = headers.Replace(separator, tseparator.Text);
                separator = tseparator.Text;
            }

            // Setting DialogResult passes the save dialog's answer to whoever opened this form;
            // FileName then reads the chosen path from that dialog.
            DialogResult = save.ShowDialog();
        }

        /// <summary>
        /// A call while a write is running is ignored rather than queued.
        /// </summary>
        public void Save(ProdData[] pd) {
            if (!bg.IsBusy)
                bg.RunWorkerAsync(pd);
        }

        /// <summary>
        /// Only raises a flag; the write loop checks it before each row and stops, leaving the rows
        /// already written in the file.
        /// </summary>
        public void Cancel() {
            if (bg.IsBusy)
                bg.CancelAsync();
        }



        private void bg_DoWork(object sender, DoWorkEventArgs e) {
            ProdData[] pdarr = (ProdData[])e.Argument;
            // curr tracks the row being written so the catch blocks can name it in their messages.
            ProdData curr = pdarr[0];
            string day = Helper.ProdDay.ToString("dd.MM.yyyy");
            int i = 0, p = 0;
            StreamWriter sw = null;
            try {
                sw = new StreamWriter(FileName, false, System.Text.Encoding.UTF8);
                if (addheaders) sw.WriteLine(headers, firstcol);
                foreach (ProdData pd in pdarr) {
                    if (bg.CancellationPending) {
                        e.Cancel = true;
                        return;
                    }
                    curr = pd;
                    sw.WriteLine(format, day, Format(pd.Parameter), pd.Passed, pd.Count, pd.Target);
                    // Progress is the share of rows finished before this one and is sent only on
                    // multiples of five: with 40 rows, row 2 gives 5 and is sent, row 3 gives 7
                    // and is not.
                    p = (int)((i * 100f) / pdarr.Length);
                    if ((p % 5) == 0) bg.ReportProgress(p);
                    i++;
                }
                // An int result signals success to bg_RunWorkerCompleted; the catch blocks leave a
                // string instead.
                e.Result = pdarr.Length;
            } catch (ArgumentException ae) {
                e.Result = string.Format("{0} dla {1}", ae.Message, curr.Parameter);
            } catch (Exception err) {
                // Unexpected errors are logged with the row index and exception type, while the
                // user only gets a short message naming the parameter.
                Server.Log("Przerwano exportowanie danych na {0} - {1} w {2}\n{3}", i, err.GetType(), curr.Parameter, err.ToString());
                e.Result = string.Format("Nieoczekiwany błąd podczas exportowania {0}", curr.Parameter);
            } finally {
                if (sw != null) sw.Close();
            }
        }

        private void bg_ProgressChanged(object sender, ProgressChangedEventArgs e) {
            Session.Curr.Action("Zapisywanie... ({0}%)", e.ProgressPercentage);
        }

        /// <summary>
        /// Chooses by outcome: cancelled, an int row count, or anything else treated as a failure
        /// whose string, if there is one, is shown to the user.
        /// </summary>
        private void bg_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e) {
            if (e.Cancelled) {
                Session.Curr.Action("Przerwano zapisywanie do pliku {0}", FileName);
            } else if (e.Result is int) {
                Session.Curr.Action("Pomyślnie zapisano {0} rekordów w {1}", e.Result, FileName);
            } else {
                string msg = e.Result is string ? e.Result as string : "Nieznany błąd podczas Exportowania";
                Session.Curr.Action("Nie udalo się zapisać do pliku {0}", FileName);
                MessageBox.Show(msg, "Błąd podczas exportu", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }



        /// <summary>
        /// Period rows hold a DateTime and are written as hour:minute; any other parameter is cast
        /// to string, so a product name goes out unchanged.
        /// </summary>
        private string Format(object o) {
            if (o is DateTime) return ((DateTime)o).ToString("HH:mm");
            else return (string)o;
        }

    }
}
