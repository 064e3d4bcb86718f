/*
 * Lets the user enter, generate, copy or paste a 32-byte key and write it through the context. The
 * key is shown as 16 text boxes of four hex digits, each holding one little-endian 16-bit word.
 * ExtractKey is the one path from the boxes back to bytes, and both saving and copying go through
 * it, so any invalid box blocks both.
 */
using System;
using System.Buffers.Binary;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using nHubLib.Utilities;

namespace FirmwareRepository.ConfigForm;

public partial class CryptoKeyForm : Window
{
    private readonly IContext _uiContext;

    /// <summary>
    /// Changes only after every box validates; generating or pasting fills the boxes but leaves
    /// this unchanged until ExtractKey runs.
    /// </summary>
    private byte[] Key { get; set; } = new byte[32];
    
    public CryptoKeyForm()
    {
        InitializeComponent();
        BuildTextboxGrid();
    }
    
    public CryptoKeyForm(IContext context) : this()
    {
        _uiContext = context;
        DataContext = this;
    }

    private void BuildTextboxGrid()
    {
        var textBoxes = KeyGrid.Children;
        // The other methods read KeyGrid children 0 to 15 as these boxes in this order, so box i
        // maps to key bytes 2i and 2i+1.
        for (var i = 0; i < 16; i++)
        {
            textBoxes.Add(new TextBox { MaxLength = 4, Width = 80, TextAlignment = TextAlignment.Center, Margin = new(2) });
        }
    }
    
    private void OkButton_Click(object sender, RoutedEventArgs e)
    {
        if (!ExtractKey()) return;
        
        try
        {
            // If the write throws, the message shows the error and the window stays open so the
            // key can be retried.
            _uiContext.WriteCryptoKey(Key);

            MessageBox.Show(this, "Key saved OK", "Crypto Key");
            
            DialogResult = true;
            Close();
        }
        catch (Exception ex)
        {
            MessageBox.Show(this, "There was a problem writing the key:\r\n" + ex, "Crypto Key");
        }
    }

    private bool ExtractKey()
    {
        var key = new byte[32];
        var textBoxes = KeyGrid.Children;
        
        var error = false;
        for (var i = 0; i < 16; i++)
        {
            var textBox = (TextBox)textBoxes[i];
            var text = textBox.Text;
            // Each box must hold exactly four hex digits; every bad box is marked red rather than
            // stopping at the first, and the key is then rejected as a whole.
            if (!(text.Length == 4 && ushort.TryParse(text, NumberStyles.HexNumber, null, out var word)))
            {
                SetTextboxState(textBox, true);
                error = true;
                continue;
            }
            
            SetTextboxState(textBox, false);
            // Box text "1234" parses to 0x1234 and lands as bytes 0x34, 0x12 at positions 2i and
            // 2i+1.
            BinaryPrimitives.WriteUInt16LittleEndian(key.AsSpan(2 * i), word);
        }

        if (error) return false;

        Key = key;
        return true;
    }

    private void SetTextboxState(TextBox textBox, bool error)
    {     
        textBox.BorderBrush = error ? Brushes.Red : SystemColors.InactiveBorderBrush;
        textBox.BorderThickness = new (error ? 2 : 1);
    }
    
    private void CancelButton_Click(object sender, RoutedEventArgs e) { DialogResult = false; Close(); }
    
    private void GenerateRandomKey_Click(object sender, RoutedEventArgs e)
    {
        var key = new byte[32];
        RandomNumberGenerator.Fill(key);
        WriteKeyToTextboxes(key);
    }

    private void WriteKeyToTextboxes(byte[] key)
    {
        var textBoxes = KeyGrid.Children;        
        for (var i = 0; i < 16; i++)
        {
            var textBox = (TextBox)textBoxes[i];
            
            textBox.Text = $"{BinaryPrimitives.ReadUInt16LittleEndian(key.AsSpan(2 * i)):X4}";
            SetTextboxState(textBox, false);
        }
    }

    private void CopyKey_Click(object sender, RoutedEventArgs e)
    {
        if (!ExtractKey()) return;

        // Copies raw byte order, so a first box of "1234" starts the copied text with "3412";
        // pasting reverses this, so a copy then paste restores the same boxes.
        Clipboard.SetText(BitConverter.ToString(Key).Replace("-", ""));
        MessageBox.Show("Key copied to clipboard");
    }

    private void PasteKey_Click(object sender, RoutedEventArgs e)
    {
        var clipboardText = Clipboard.GetText();
        if (clipboardText.Length >= 64)
        {
            var cleanKey = clipboardText.Replace("-", "");
            // Dashes are stripped, matching BitConverter output, but any other non-hex character
            // such as a space or line break rejects the text; only the first 64 digits are used.
            if (cleanKey.All(char.IsAsciiHexDigit) && cleanKey.Length >= 64)
            {
                var key = Enumerable.Range(0, 32)
                                    .Select(idx => byte.Parse(cleanKey.AsSpan(idx * 2, 2),
                                                              NumberStyles.HexNumber)).ToArray();
                WriteKeyToTextboxes(key);
                MessageBox.Show("Key pasted from clipboard");
                return;
            }
        }
        
        MessageBox.Show("The clipboard doesn't appear to contain a valid key");
    }
}
