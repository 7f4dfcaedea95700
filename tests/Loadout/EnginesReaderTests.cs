using Xunit;

// The engine table that Critical.engineRate and UpdateGyroWeight read: engines.tsv beside the game, as Main loads it.
public class EnginesReaderTests
{
	[Fact]
	public void RatingsAnswerTheTechManualWeights()
	{
		// The constructor reads engines.tsv from beside the game, so no table is passed.
		EnginesReader engines = new EnginesReader();

		EnginesReader.Row r = engines.Find_Rate(250);
		Assert.Equal(12.5f, r.Std);
		Assert.Equal(6.5f, r.XL);
		Assert.Equal(9.5f, r.Light);
		Assert.Equal(19f, r.Compact);
		Assert.Equal(3f, r.Gyro);
		Assert.Equal(19f, engines.Find_Rate(300).Std);
		Assert.Equal(52.5f, engines.Find_Rate(400).Std);
		Assert.Equal(0.5f, engines.Find_Rate(10).Std);
	}

	[Fact]
	public void UnknownRatingHasNoRow()
	{
		EnginesReader engines = new EnginesReader();

		// Only listed ratings have rows. 252 lies between steps, 405 past the last row and 0 below
		// the first, so callers get null.
		Assert.Null(engines.Find_Rate(252));
		Assert.Null(engines.Find_Rate(405));
		Assert.Null(engines.Find_Rate(0));
	}
}
