/*
 * Edits map labels held by a LabelManager. StartEdit fills form fields from a label, and EndEdit
 * writes them back with a unique name and both altitudes filled in. New creates a placeholder
 * label that is then positioned on the map; new labels use the click-to-place mode and existing
 * ones the drag mode. Validate keeps a new label invalid until its caption differs from the
 * placeholder and its altitude differs from the one recorded at creation.
 */
using AssemblyCSharp;
using ObjectEditors.ObjectData;
using System;
using System.Collections.Generic;

namespace ObjectEditors
{
    public class LabelObjectEditor : BaseObjectEditor<LabelManagedObject>
    {
        private const string kNewLabelName = "";
        private const string kNewCaption = "NEW";
        private const int kDefaultImportance = 0;
        private LabelManager manager;
        /// <summary>
        /// The altitude of the temporary world point from the most recent New call. Validate
        /// compares against it to tell whether the label has been placed.
        /// </summary>
        private float newLabelAltitude;

        private EditorMode<IHasLocation> defaultMode = new DragPointMode();
        private EditorMode<IHasLocation> defaultNewMode = new SetPositionPointMode();

        public LabelObjectEditor(LabelManager manager)
        {
            this.manager = manager;
        }

        /// <summary>
        /// The manager's dictionary is keyed by label name, which EndEdit relies on when it looks
        /// up a name.
        /// </summary>
        public override IEnumerable<LabelManagedObject> Items { get { return manager.ManagedLabels.Values; } }

        public override EditorMode DefaultMode { get { return defaultMode; } }
        public override EditorMode DefaultNewMode { get { return defaultNewMode; } }

        public override DataFields StartEdit(LabelManagedObject selectedObject)
        {
            var data = base.StartEdit(selectedObject);

            selectedObject.Highlight(true);
            MapLabel label = selectedObject.Content;

            DataFields dataFields = new DataFields();

            dataFields.Add(new DataFieldText(kName, label.Name));

            // Every MapLabelType name is offered, and the current type is preselected by its
            // string form. EndEdit parses that string back with Enum.Parse.
            var labelTypes = new List<string>();
            foreach (var item in Enum.GetNames(typeof(MapLabelType)))
            {
                labelTypes.Add(item);
            }
            dataFields.Add(new DataFieldList(kType, labelTypes, label.LabelType.ToString()));

            dataFields.Add(new DataFieldText(kCaption, label.Caption));

            dataFields.Add(new DataFieldInteger(kImportance, label.Importance));

            // Both altitude units are shown; EndEdit fills in whichever one is left at zero.
            dataFields.Add(new DataFieldInteger(kAltitudeFeet, label.AltitudeFeet));
            dataFields.Add(new DataFieldInteger(kAltitudeMeters, label.AltitudeMeters));

            return dataFields;
        }

        public override void EndEdit(LabelManagedObject selectedObject, DataFields data = null)
        {
            var label = selectedObject.Content;

            if (data != null)
            {
                // Form input is pulled into the fields before any value is read.
                data.UpdateFromInput();

                // Set name
                var caption = data.GetValue<string>(kCaption);
                var name = data.GetValue<string>(kName);

                // An empty name falls back to the caption, or to "Label" when the caption is empty
                // as well.
                if (string.IsNullOrEmpty(name))
                {
                    name = !string.IsNullOrEmpty(caption) ? caption : "Label";
                }

                var newName = name;
                var i = 1;
                // This appends " 1", " 2" and so on until the name is free. For example, "Peak"
                // becomes "Peak 1" if "Peak" is taken, or "Peak 2" if both are taken. The label
                // itself does not count, so re-saving an unchanged name keeps it.
                while (manager.HasLabel(newName) && manager.ManagedLabels[newName] != selectedObject)
                {
                    newName = name + " " + i;
                    i++;
                }

                label.Name = newName;

                label.LabelType = (MapLabelType)Enum.Parse(typeof(MapLabelType), data.GetValue<string>(kType));

                label.Caption = caption;
                label.Importance = data.GetValue<int>(kImportance);

                label.AltitudeFeet = data.GetValue<int>(kAltitudeFeet);
                label.AltitudeMeters = data.GetValue<int>(kAltitudeMeters);

                // When only one unit is nonzero, the other is derived from it through kFeetInMeter
                // and rounded to a whole number. When both are set, or both are zero, they are
                // kept as entered.
                if (label.AltitudeFeet == 0 && label.AltitudeMeters != 0)
                {
                    label.AltitudeFeet = (int)Math.Round(label.AltitudeMeters * kFeetInMeter);
                }
                else if (label.AltitudeMeters == 0 && label.AltitudeFeet != 0)
                {
                    label.AltitudeMeters = (int)Math.Round(label.AltitudeFeet / kFeetInMeter);
                }

                selectedObject.RefreshTexts();

                // Runs after the label's name may have changed.
                manager.RefreshLabelNames();
            }

            // The highlight is removed whether or not any data was saved.
            selectedObject.Highlight(false);

            base.EndEdit(selectedObject, data);
        }

        public override void Delete(LabelManagedObject selectedObject)
        {
            // Deleting only unloads the label from the manager.
            manager.UnloadLabel(selectedObject);
        }

        public override bool IsNew(LabelManagedObject selectedObject)
        {
            var label = selectedObject.Content;
            var worldPoint = label.WorldLocation;

            // A label counts as new while its name is empty, or its location is missing or still
            // the temporary point.
            return label.Name == string.Empty || worldPoint == null || AnyObjectEditor.IsTemporaryWorldPoint(worldPoint);
        }

        public override LabelManagedObject New()
        {
            var mapLabel = new MapLabel
            {
                Name = string.Empty,
                LabelType = MapLabelType.Unknown,
                Importance = kDefaultImportance,
                Caption = kNewCaption,
                Caption2 = string.Empty,
                WorldLocation = AnyObjectEditor.CreateTemporaryWorldPoint()
            };

            // Recorded so Validate can tell when a map click has moved the label.
            newLabelAltitude = mapLabel.WorldLocation.Altitude;
            return manager.LoadLabel(mapLabel);
        }

        public override EditorValidation Validate(LabelManagedObject selectedObject, DataFields dataFields)
        {
            var result = base.Validate(selectedObject, dataFields);
            if (result != EditorValidation.Valid)
            {
                return result;
            }

            var label = selectedObject.Content;

            if (IsNew(selectedObject))
            {
                // The placeholder caption has to be changed first; only after that is the position
                // checked.
                if (dataFields.GetValue<string>(kCaption) == kNewCaption)
                {
                    return new EditorValidation("Set caption", "Caption text is not set");
                }
                else if (label.WorldLocation.Altitude == newLabelAltitude)
                {
                    // Placement is detected only by a change of altitude from the value recorded
                    // in New.
                    return new EditorValidation("Set position", "Click on the map to set map label position");
                }
            }

            return EditorValidation.Valid;
        }
    }
}
