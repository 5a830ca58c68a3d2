/*
 * UI view of a managed map object, extending ICommentableObject: descriptive text and properties,
 * contributors, length, optional rating, loved and done flags, enabled state, colors and icon,
 * plus methods to highlight it, snap to the standard view, name its type and get its selectable
 * form and default line.
 */
using UnityEngine;
using System.Collections.Generic;
using static AssemblyCSharp.DalvolixContent;
using AssemblyCSharp;

public interface IManagedObjectUIProxy : ICommentableObject
{
	string ShortDescription { get; }
    List<AtlasUser> Contributors { get; }
	string Length { get; }
	int? Rating { get; }
    bool IsOffPiste { get; }
    string TitleProperties { get; }
    string PopupProperties { get; }
    string FullProperties { get; }
    bool Enabled { get; set; }
	bool LovedIt { get;set; }
    bool DoneIt { get; set; }
    Color MenuColorLight { get; }
    bool IsDashedColor { get; }
    string Icon { get; }

    ISelectableObject GetISelectable();

    void SnapToStandardView();
    void Highlight(bool on);

    string GetObjectTypeName();
    Line GetDefaultLine();
}
