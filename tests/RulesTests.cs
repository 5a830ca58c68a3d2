// The areas' "Active" expressions as FPUpdateManager evaluates them, and the unit rules lengths and speeds are shown with.
using System;
using AssemblyCSharp;
using Xunit;

/// <summary>ExpressionEvaluator over the variables FPUpdateManager sets; UnitConverter's metric and imperial labels.</summary>
public class RulesTests
{
	/// <summary>The variables FPUpdateManager.GetAreasFromParse sets for an Android Ski app 2.3 (2.3.1), data 3.2.</summary>
	static ExpressionEvaluator AreaEvaluator()
	{
		var evaluator = new ExpressionEvaluator();
		evaluator.SetVariableVersion("Version", new Version("2.3"));
		evaluator.SetVariableVersion("VersionFull", new Version("2.3.1"));
		evaluator.SetVariableVersion("DataVersion", new Version("3.2"));
		evaluator.SetVariableString("App", "Ski");
		evaluator.SetVariableString("Activity", "act01");
		evaluator.SetVariableBool("IsIOS", false);
		evaluator.SetVariableBool("IsAndroid", true);
		evaluator.SetVariableBool("IsProduction", false);
		return evaluator;
	}

	[Theory]
	[InlineData("true", true)]
	[InlineData("Version >= 2.1 && IsAndroid", true)]
	[InlineData("Version >= 2.10", false)]
	[InlineData("VersionFull > 2.3 && VersionFull < 2.3.2", true)]
	[InlineData("App == Ski || App == 'Hike'", true)]
	[InlineData("App != \"ski\"", false)]
	[InlineData("!(IsIOS || IsProduction) && DataVersion == 3.2", true)]
	[InlineData("", false)]
	[InlineData("Version >= ", false)]
	[InlineData("(IsAndroid", false)]
	public void ActiveExpressionsOfAreas(string expression, bool active)
	{
		Assert.Equal(active, AreaEvaluator().Evaluate(expression));
	}

	[Fact]
	public void LengthsAndSpeedsFollowTheChosenUnitsAndTheChoiceIsKept()
	{
		using (new TestWorld())
		{
			try
			{
				UnitConverter.CurrentUnits = UnitConverter.Type.Metric;
				Assert.Equal("1235m", UnitConverter.ConvertToString(1234.6f));
				Assert.Equal("2.5 km", UnitConverter.ConvertToString(2500f, UnitConverter.LengthUnits.km_mi, "0.0", true, true));
				Assert.Equal("36.0km/h", UnitConverter.ConvertToString(10f, UnitConverter.SpeedUnits.km_mi_perHour, "0.0"));

				UnitConverter.CurrentUnits = UnitConverter.Type.Imperial;
				Assert.Equal("3281 ft", UnitConverter.ConvertToString(1000f, true, true));
				Assert.Equal("1.0mi", UnitConverter.ConvertToString(1609.344f, UnitConverter.LengthUnits.km_mi, "0.0"));
				Assert.Equal("22.4", UnitConverter.ConvertToString(10f, UnitConverter.SpeedUnits.km_mi_perHour, "0.0", false));
				Assert.Equal(" ft", UnitConverter.UnitsToString(UnitConverter.LengthUnits.m_ft, true));
				// The choice is kept in the preferences for the next start.
				Assert.Equal((int)UnitConverter.Type.Imperial, UnityEngine.PlayerPrefs.GetInt("UnitConverter.CurrentUnits", -1));
			}
			finally
			{
				UnitConverter.CurrentUnits = UnitConverter.Type.Metric;
			}
		}
	}
}
