/*
 * Edits pistes or off-pistes, depending on the editor type, through a shared piste manager.
 * StartEdit highlights the piste and builds its name field, plus a piste-type list for pistes
 * only, and EndEdit writes those values back into the content. New creates content with a
 * temporary line and loads it through the manager. IsNew and IsTemporary treat a piste that holds
 * only that temporary line as not yet committed. Validate adds a topology check after the base
 * one, and GetFlags sums up topology problems as letters.
 */
using AssemblyCSharp;
using AssemblyCSharp.Topology2;
using ObjectEditors.ObjectData;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ObjectEditors {
    public class PisteObjectEditor : BaseObjectEditor<PisteManagedObject>
    {
        private readonly PisteManager manager;

        private readonly PisteObjectEditorType pisteType;
        /// <summary>
        /// The two default modes differ only in the flag passed to DragNetworkLineMode.
        /// </summary>
        private EditorMode<NetworkManagedObject> defaultMode = new DragNetworkLineMode(false);
        private EditorMode<NetworkManagedObject> defaultNewMode = new DragNetworkLineMode(true);

        public PisteObjectEditor(PisteManager manager, PisteObjectEditorType pisteType) {
            this.manager = manager;
            this.pisteType = pisteType;
        }

        private static PisteContent GetContent(PisteManagedObject managedPiste) {
            return managedPiste.Content;
        }

        public override EditorMode DefaultMode
        {
            get
            {
                return this.defaultMode;
            }
        }

        public override EditorMode DefaultNewMode
        {
            get
            {
                return this.defaultNewMode;
            }
        }

        public override IEnumerable<PisteManagedObject> Items
        {
            // Off-piste editors list the manager's off-pistes, and every other editor type lists
            // its pistes.
            get { return pisteType == PisteObjectEditorType.OffPiste ? manager.OffPistes : manager.Pistes; }
        }

        public string GetFlags(PisteManagedObject pmo)
        {
            // Flags are added in the fixed order A, B, C, D, each at most once. A piste with
            // undecided nodes and an invalid topology gives "AD", and one with no problems gives
            // an empty string.
            string flags = string.Empty;
            var topology = pmo.topology;

            //If any nodes have decisionRequired = true, flag A
            if (topology.Nodes.Any(n => n.DecisionRequired))
            {
                flags += 'A';
            }

            //If start of piste line lower than end, flag B
            foreach (var item in pmo.Lines)
            {
                //check the Y of the first and last points in the line
                var start = item.Points.First();
                var end = item.Points.Last();

                // A line whose first point is lower than its last, for example 1200 then 1350,
                // adds flag B.
                if (start.y < end.y)
                {
                    flags += 'B';
                    break;
                }
            }

            if (topology.ValidateLoops())
            {
                flags += 'C';
            }

            if (!topology.IsValid)
            {
                flags += 'D';
            }

            return flags;
        }

        public override DataFields StartEdit(PisteManagedObject pmo)
        {
            base.StartEdit(pmo);
            pmo.HighlightAll(true);
            pmo.ShowPointMarkers(true);

            var content = GetContent(pmo);


            var data = new DataFields
            {
                new DataFieldText(kName, content.Name.Value), //localised in English
            };

            // Only show Type on Pistes
            if (pisteType == PisteObjectEditorType.Piste)
            {

                var localTypes = new List<string>();

                PisteColorsConfig colorsConfig = Terrascope.Instance.TerrainManager.GetPisteColors();
                //first only include Piste type in the list of types we can select
                foreach (PisteColorsConfig.PisteColor color in colorsConfig.GetUsedColors(false))
                {
                    // The type list holds the piste types of the used colours as names, and
                    // EndEdit parses them back with Enum.Parse.
                    localTypes.Add(color.pisteType.ToString());
                }

                data.Add(new DataFieldList(kType, localTypes, content.PisteType.ToString()));
            }

            return data;
        }

        public override void EndEdit(PisteManagedObject selectedObject, DataFields data)
        {
            var content = GetContent(selectedObject);

            // When data is null no field values are written back; only the highlight and the point
            // markers are reset.
            if (data != null)
            {
                content.Name.SetTranslation("EN", data.GetValue<string>(kName));
                if (this.pisteType == PisteObjectEditorType.Piste)
                {
                    content.PisteType = (PisteType)Enum.Parse(typeof(PisteType), data.GetValue<string>(kType));
                }

                // The filename is taken from the name only while the piste is new, so renaming a
                // saved piste keeps its file.
                if (IsNew(selectedObject))
                {
                    content.Filename = data.GetValue<string>(kName);
                }
            }

            selectedObject.Highlight(false);
            selectedObject.ShowPointMarkers(false);
            base.EndEdit(selectedObject, data);
        }

        public override void Delete(PisteManagedObject pisteManaged)
        {
            var content = GetContent(pisteManaged);
            // The piste is unloaded by its name converted to a string, together with its off-piste
            // flag.
            manager.UnloadPiste((string)content.Name, content.IsOffPiste);
        }


        public override bool IsNew(PisteManagedObject selectedObject)
        {
            var content = GetContent(selectedObject);
            // No filename or no lines means new; a piste loaded from a file with one real line is
            // not new.
            if (string.IsNullOrEmpty(content.Filename) || selectedObject.Lines.Count() == 0)
            {
                return true;
            }

            return selectedObject.Lines.Count() == 1 && AnyObjectEditor.IsTemporaryLine(selectedObject.Lines.First());    //still new if had temp line added, but still not committed
        }

        public override AssemblyCSharp.PisteManagedObject New()
        {
            var name = new MultiLangString();
            // The name starts as an empty English translation, which EndEdit later fills from the
            // name field.
            name.SetTranslation("EN", string.Empty);

            var colorsConfig = Terrascope.Instance.TerrainManager.GetPisteColors();
            // Throws if no piste colours are in use. New pistes take the first used type, and
            // off-pistes always take OffPiste.
            PisteType firstColor = colorsConfig.GetUsedColors(false)[0].pisteType;

            PisteContent content = new PisteContent() {
                Name = name,
                PisteType = pisteType == PisteObjectEditorType.OffPiste ? PisteType.OffPiste : firstColor
            };

            // The temporary line gives the piste a line to load with, and IsNew and IsTemporary
            // recognise it through AnyObjectEditor.IsTemporaryLine.
            Line line = AnyObjectEditor.CreateTemporaryLine();
            ModelLineData ld = new ModelLineData(line);

            return manager.LoadPiste(ld, content, pisteType == PisteObjectEditorType.OffPiste);
        }

        public override EditorValidation Validate(PisteManagedObject selectedObject, DataFields dataFields)
        {
            var baseValidation = base.Validate(selectedObject, dataFields);
            if (baseValidation != EditorValidation.Valid)
                return baseValidation;

            List<string> errors, warnings;
            // Topology errors and warnings are joined into one message: errors ["gap"] and
            // warnings ["loop"] give "gap, loop".
            if (!selectedObject.topology.Validate(out errors, out warnings, writeToLog: true))
            {
                var full = new List<string>(errors);
                full.AddRange(warnings);
                return new EditorValidation("Invalid topology", string.Join(", ", full.ToArray()));
            }

            return EditorValidation.Valid;
        }

        public override bool IsTemporary(IEditableObject obj)
        {
            var pmo = (PisteManagedObject)obj;
            // A piste is temporary when it has no lines or only the temporary line; unlike IsNew,
            // the filename is not checked.
            return pmo.Lines.Count() == 0 || (pmo.Lines.Count() == 1 && AnyObjectEditor.IsTemporaryLine(pmo.Lines.First()));
        }
    }
}
