/*
 * Edits the MMSI, IMO number and ship name kept in a configuration's application data block.
 * LoadConfig must run first: it keeps the configuration, fills the fields from the decoded block
 * and hides panels by tag, and saving then rebuilds the block into that same configuration and
 * flags it for saving.
 */
using nHubLib;
using nHubLib.Utilities;
using System.Windows;

namespace FirmwareRepository.ConfigForm;

public partial class AisCard2Form : Window
{
	private readonly IContext       _uiContext;
	private          SystemConfiguration? _systemConfig;

	public AisCard2Form()
	{
		_uiContext = null;
		InitializeComponent();
	}

	public AisCard2Form(IContext context)
	{
		_uiContext = context;
		InitializeComponent();
		DataContext = this;
	}

	/// <summary>
	/// Function called on window closing.
	/// </summary>
	protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
	{
		base.OnClosing(e);
	}

	/// <summary>
	/// The save handler writes into this same configuration, so LoadConfig must be called before
	/// the window can save.
	/// </summary>
	public void LoadConfig(SystemConfiguration config)
	{
		_systemConfig = config;

		var gatewayConfig = AisGateConfig.FromBinary(config.ApplicationDataBlock);
		
		MMSI.Text = gatewayConfig.MMSI.ToString();
		IMO.Text = gatewayConfig.IMO.ToString();
		ShipName.Text = gatewayConfig.Name;

		// AISGATE3 and AISGATE5 show only the MMSI, and AISGATE5 also exposes the key button and
		// the zero-MMSI warning; other tags keep the panels as the window defines them.
		switch (_uiContext.ApplicationTag)
		{
			case "AISGATE3":
				IMOPanel.Visibility = Visibility.Collapsed;
				ShipNamePanel.Visibility = Visibility.Collapsed;
				break;
			
			case "AISGATE5":
				IMOPanel.Visibility = Visibility.Collapsed;
				ShipNamePanel.Visibility = Visibility.Collapsed;
				CryptoKeyButton.Visibility = Visibility.Visible;     	
				MMSIMessage.Content = "Zero MMSI will disable Iridium transmission";
				break;
		}
	}

	//
	// Event Handlers
	//

	private void SaveButton_Click(object sender, RoutedEventArgs e)
	{
		AisGateConfig result = new AisGateConfig();
		
		// A blank or non-numeric entry leaves MMSI or IMO at 0, not at the loaded value.
		if (uint.TryParse(MMSI.Text, out var mmsi))
		{
			result.MMSI = mmsi;
		}
		
		if (uint.TryParse(IMO.Text, out var imo))
		{
			result.IMO = imo;
		}

		result.Name = ShipName.Text.ToUpperInvariant();
		
		_systemConfig!.ApplicationDataBlock = result.ToBinary();
		_uiContext.ConfigNeedsSaving = true;
		Close();
	}

	private void CancelButton_Click(object sender, RoutedEventArgs e) => Close();

	private void KeyButton_Click(object sender, RoutedEventArgs e)
	{
		// The key dialog writes its key itself, and this form then closes without saving any MMSI
		// edits.
		var keyForm = new CryptoKeyForm(_uiContext);
		keyForm.ShowDialog();
		Close();
	}
}
