/*
 * Collects a trip's title and the service it belongs to, optionally pre-filled from an existing
 * trip, and exposes the entry as Result only after it passes validation. The combo box lists the
 * services in the same order as the list passed in, so its selected index maps straight back to a
 * service and its Id. TryAccept runs from the OK button or the Enter key; it checks both fields,
 * builds a new Voyage and closes with OK. Cancel or Escape closes with Cancel and leaves Result
 * null.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using ScolarBudget.Data;
using ScolarBudget.UI.Controls;

namespace ScolarBudget.UI.Views;

/// <summary>
/// Boîte de dialogue de saisie d'un voyage : intitulé et service
/// concerné. Les montants relatifs au voyage ne sont pas saisis ici mais
/// dans la boîte de financement.
/// </summary>
internal sealed class VoyageDialog : Form
{
    private readonly TextBox _intitule = Ui.TextField();
    private readonly ComboBox _service;

    /// <summary>Services proposés dans la liste.</summary>
    private readonly List<Service> _services;

    /// <summary>Le voyage saisi si la boîte a été validée.</summary>
    public Voyage Result { get; private set; } = null!;

    public VoyageDialog(List<Service> services, Voyage? existing = null)
    {
        _services = services;
        // Entry i of the combo is services[i], and TryAccept relies on this to index _services
        // with SelectedIndex.
        _service = Ui.ComboField(services.Select(s => s.Abreviation + " — " + s.Intitule));

        Text = existing == null ? "Nouveau voyage" : "Modifier le voyage";
        Font = Theme.Base;
        BackColor = Theme.Background;
        FormBorderStyle = FormBorderStyle.FixedDialog;
        MaximizeBox = false;
        MinimizeBox = false;
        ShowIcon = false;
        StartPosition = FormStartPosition.CenterParent;
        ClientSize = new Size(460, 200);
        Padding = new Padding(16);

        var ok = Ui.PrimaryButton(existing == null ? "Ajouter" : "Enregistrer");
        ok.Click += (_, _) => TryAccept();
        var cancel = Ui.SecondaryButton("Annuler");
        cancel.Click += (_, _) => { DialogResult = DialogResult.Cancel; Close(); };

        var buttons = new FlowLayoutPanel
        {
            Dock = DockStyle.Bottom,
            FlowDirection = FlowDirection.RightToLeft,
            WrapContents = false,
            AutoSize = true,
            Margin = Padding.Empty,
        };
        buttons.Controls.Add(ok);
        buttons.Controls.Add(cancel);

        var grid = new TableLayoutPanel { ColumnCount = 1, AutoSize = true, Dock = DockStyle.Top, Margin = Padding.Empty };
        grid.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
        grid.Controls.Add(Ui.Field("Intitulé du voyage", _intitule), 0, 0);
        grid.Controls.Add(Ui.Field("Service concerné", _service), 0, 1);

        if (existing != null)
        {
            _intitule.Text = existing.Intitule;
            // Selects the combo entry whose service Id matches the trip's; if none matches,
            // nothing is selected and TryAccept will ask for a service.
            for (var i = 0; i < services.Count; i++)
            {
                if (services[i].Id == existing.ServiceId)
                {
                    _service.SelectedIndex = i;
                    break;
                }
            }
        }

        Controls.Add(grid);
        Controls.Add(buttons);
        AcceptButton = ok;
        CancelButton = cancel;
    }

    private void TryAccept()
    {
        // The title is trimmed first, so a title made only of spaces counts as empty and is
        // rejected.
        var intitule = _intitule.Text.Trim();
        if (intitule.Length == 0)
        {
            MessageBox.Show("Indiquez l'intitulé du voyage.", "Scolar Budget", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            return;
        }
        if (_service.SelectedIndex < 0)
        {
            MessageBox.Show("Choisissez le service concerné.", "Scolar Budget", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            return;
        }
        // A new Voyage holding only the title and the service Id; the existing trip passed to the
        // constructor is never modified here.
        Result = new Voyage
        {
            Intitule = intitule,
            ServiceId = _services[_service.SelectedIndex].Id,
        };
        DialogResult = DialogResult.OK;
        Close();
    }
}
