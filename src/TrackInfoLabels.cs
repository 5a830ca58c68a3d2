/*
 * Fills a fixed grid of track statistic labels from a TrackData, choosing a summer or winter
 * layout by the current season. The winter layout uses every value label. The summer layout reuses
 * the same labels for different figures and blanks the ones it has no figure for.
 */
using UnityEngine;
using AssemblyCSharp;

public class TrackInfoLabels : MonoBehaviour {
	
	[Header("Mountains (Left/Middle/Right)")]
	public UILabel labelMLValue;
	public UILabel labelMLValue2;
	public UILabel labelMMValue;
	public UILabel labelMRValue;
	public UILabel labelMRUnits;
	public UILabel labelMRValue2;
	
	[Header("Top Left")]
	public UILabel labelTLHeader;
	public UILabel labelTLValue;
	public UILabel labelTLValue2;
	
	[Header("Top Right")]
	public UILabel labelTRValue;
	public UILabel labelTRValue2;
	public UILabel labelTRValue3;
	
	[Header("Right")]
	public UILabel labelRightValue;
	public UILabel labelRightValue2;
	public UILabel labelRightValue3;

	/// <summary>
	/// The season is read on each call, so one instance can switch layouts; labelTLHeader is not
	/// written by either layout.
	/// </summary>
	public void SetLabels(TrackData track)
	{
		if (CurrentApplicationInfo.IsSummer)
			SetLabelsSummer(track);
		else
			SetLabelsWinter(track);
	}

	public void SetLabelsWinter(TrackData track)
	{
		//Winter Left
		labelMLValue.text = track.GetDisplay_MaxGradient(false);
		labelMLValue2.text = track.GetDisplay_AverageGradient(true);
		
		//Winter Middle
		labelMMValue.text = track.Display_Duration;
		
		//Winter Right
		labelMRValue.text = track.GetDisplay_MaxSpeedCorrected(false, false);
		labelMRValue2.text = track.GetDisplay_AverageSpeed(true, true);
		// The units label is written only by the winter layout, and the summer layout leaves its
		// text unchanged.
		labelMRUnits.text = UnitConverter.UnitsToString(UnitConverter.SpeedUnits.km_mi_perHour);
		
		// Winter Top Right
		labelTRValue.text = track.GetDisplay_VerticalDescent(true, false);
		labelTRValue2.text = track.GetDisplay_VerticalAscent(true, true);
		labelTRValue3.text = track.GetDisplay_VerticalTotal(true, true);
		
		// Winter right
		labelRightValue.text = track.GetDisplay_DescentLength(true, false);
		labelRightValue2.text = track.GetDisplay_AscentLength(true, true);
		labelRightValue3.text = track.GetDisplay_TotalLength(true, true);
		
		// Winter top left
		labelTLValue.text = track.GetDisplay_MaxAltitude(true, false);
		labelTLValue2.text = track.GetDisplay_MinAltitude(true, true);
	}

	/// <summary>
	/// Summer shows total length in the left slot, where winter shows gradients, and puts average
	/// speed and then maximum speed in the right slot.
	/// </summary>
	public void SetLabelsSummer(TrackData track)
	{
		//Summer Left
		labelMLValue.text = track.GetDisplay_TotalLength(false, false);
		// Blanked so a value left from an earlier winter fill does not remain.
		labelMLValue2.text = "";
		
		//Summer Middle
		labelMMValue.text = track.Display_Duration;

		//Summer Right
		labelMRValue.text = track.GetDisplay_AverageSpeed(false, false);
		labelMRValue2.text = track.GetDisplay_MaxSpeed(false);
		
		//Summer Top Right
		labelTRValue.text = track.GetDisplay_VerticalAscent(false, false);
		labelTRValue2.text = track.GetDisplay_VerticalDescent(false, false);
		labelTRValue3.text = "";
		
		// Summer Right
		labelRightValue.text = "";
		labelRightValue2.text = "";
		labelRightValue3.text = "";
		
		// Summer top left
		labelTLValue.text = track.GetDisplay_MaxAltitude(false, false);
		labelTLValue2.text = track.GetDisplay_MinAltitude(false, false);
	}
}
