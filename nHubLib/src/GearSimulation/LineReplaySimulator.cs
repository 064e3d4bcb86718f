using System.Collections.Generic;
using System.ComponentModel;
using System.Text;

namespace nHubLib.GearSimulation;

/// <summary>
/// Replay a string as lines at a fixed interval
/// </summary>
///
[Description("Text replay")]
public class LineReplaySimulator : ReplaySimulator
{
	/// <summary>
	/// Constructor, 1 second interval between lines
	/// </summary>
	public LineReplaySimulator() : base(TimeSpan.FromSeconds(1))
	{

	}

	/// <summary>
	/// Constructor, fixed interval between lines
	/// </summary>
	/// <param name="interval"></param>
	public LineReplaySimulator(TimeSpan interval) : base(interval)
	{

	}

	/// <summary>
	/// Return next line of Text
	///
	/// </summary>
	/// <returns></returns> 
	protected override IEnumerable<byte> GetData()
	{
		lock (_lock)
		{
			// An empty Text yields no bytes for this tick instead of failing.
			if (Text.Length == 0) return [];
			// Wrap back to the first line here rather than after the increment, so replacing Text
			// with a shorter array takes effect without an index out of range.
			if (_lineIndex >= Text.Length)
			{
				_lineIndex = 0;
			}
			return Encoding.ASCII.GetBytes(Text[_lineIndex++] + Environment.NewLine);
		}
	}

	/// <summary>
	/// Number of lines at Interval
	/// </summary>
	public override string DescriptionString => $"Replay {Text.Length} lines @ {(int)Interval.TotalMilliseconds}ms per line";

	public override string[] Text
	{
		get => _text;
		set
		{
			// Taking the same lock as GetData means a new array is never swapped in while a line
			// is being read and the index advanced.
			lock (_lock)
			{
				_text = value;
			}
		}
	}

    private string[] _text = [];
    private readonly object _lock = new();
    private int _lineIndex;
}
