/*
 * Each call returns the next Text line as ASCII bytes and wraps to the first line after the last.
 * Lines already starting with '$' or '!' get only a newline; other lines are wrapped in a '$'
 * NmeaSentence. GetData and the Text setter share one lock, so the array is never swapped partway
 * through a read.
 */
using System.ComponentModel;
using System.Text;

namespace nHubLib.GearSimulation;

/// <summary>
/// Replay a string as NmeaSentences at a fixed interval
/// </summary>
///
[Description("Nmea replay")]
public class NmeaReplaySimulator : ReplaySimulator
{
	public NmeaReplaySimulator() : base(TimeSpan.FromSeconds(1))
	{

	}

	public NmeaReplaySimulator(TimeSpan interval) : base(interval)
	{

	}

	protected override IEnumerable<byte> GetData()
	{
		lock (_lock)
		{
			if (Text.Length == 0) return [];
			// The index also resets here when the setter installs a shorter array, so it never
			// reads past the end.
			if (_lineIndex >= Text.Length)
			{
				_lineIndex = 0;
			}
			var line = Text[_lineIndex++];
			// eliminate AIS test line end tags
			line = line.Replace("<cr>", "")
				.Replace("<lf>", "")
				.Replace("<CR>", "")
				.Replace("<LF>", "");

			if (line.StartsWith('$') || line.StartsWith('!'))
			{
				return Encoding.ASCII.GetBytes(line + Environment.NewLine);
			}

			// Only unframed lines reach this point.
			NmeaSentence sentence = new('$', line);
			return Encoding.ASCII.GetBytes(sentence.ToTxString());
		}
	}

	public override string DescriptionString => $"Replay {Text.Length} NmeaSentences @ {(int)Interval.TotalMilliseconds}ms per sentence";

	public override string[] Text
	{
		get => _sentences;
		set
		{
			lock (_lock)
			{
				_sentences = value;
			}
		}
	}
	private string[] _sentences = [];
	private readonly object _lock = new();
    private int _lineIndex;
}
