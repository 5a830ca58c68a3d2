/*
 * Editor for map symbols of one SymbolType, taken from a SymbolManager. New loads a symbol with an
 * empty English name, a null Filename and a temporary placeholder point. New symbols are placed
 * with SetPositionPointMode, and existing ones are moved with DragPointMode. StartEdit highlights
 * the symbol and offers name and importance fields. EndEdit writes them back, refreshes the icon
 * and, for a symbol without a filename, uses the name as its filename.
 */
using System.Collections.Generic;
using AssemblyCSharp;
using ObjectEditors.ObjectData;

namespace ObjectEditors
{
	public class SymbolObjectEditor : BaseObjectEditor<SymbolManagedObject>
	{
		private SymbolManager manager;
		private SymbolType symbolType;

		private EditorMode<IHasLocation> defaultMode = new DragPointMode();
		private EditorMode<IHasLocation> defaultNewMode = new SetPositionPointMode();

		public SymbolObjectEditor(SymbolManager manager, SymbolType symbolType)
		{
			this.manager = manager;
			this.symbolType = symbolType;
		}

		private static SymbolContent GetContent(SymbolManagedObject managedSymbol)
		{
			return managedSymbol.Content;
		}

		public override IEnumerable<SymbolManagedObject> Items
		{
			get
			{
				// Only symbols of this editor's type are listed.
				return manager.GetAllSymbolsOfType(symbolType);
			}
		}

		public override EditorMode DefaultMode
		{
			get
			{
				return defaultMode;
			}
		}

		public override EditorMode DefaultNewMode
		{
			get
			{
				return defaultNewMode;
			}
		}

		public override DataFields StartEdit(SymbolManagedObject selectedObject)
		{
			base.StartEdit(selectedObject);

			selectedObject.Highlight(true);
			SymbolContent content = GetContent(selectedObject);
			return new DataFields()
			{
				new DataFieldText(kName, content.Name.Value),
				new DataFieldInteger(kImportance, content.Importance),
			};
		}

		public override void EndEdit(SymbolManagedObject selectedObject, DataFields data = null)
		{
			SymbolContent content = GetContent(selectedObject);
			if (data != null)
			{
				content.Name.SetTranslation("EN", data.GetValue<string>(kName));
				content.Importance = data.GetValue<int>(kImportance);
				// The icon is refreshed after the name and importance change, so it shows the new
				// values.
				selectedObject.RefreshIcon();
				// IsNew depends only on Filename, so the filename is set once, on the first save.
				if (IsNew(selectedObject))
				{
					content.Filename = data.GetValue<string>(kName);
				}
			}
			selectedObject.Highlight(false);
			base.EndEdit(selectedObject, data);
		}

		public override void Delete(SymbolManagedObject managedSymbol)
		{
			// A null symbol is ignored.
			if (managedSymbol != null)
			{
				manager.Unload(managedSymbol);
			}
		}

		public static bool IsNewSymbol(SymbolManagedObject selectedObject)
		{
			SymbolContent content = GetContent(selectedObject);
			// New sets Filename to null, so a symbol stays new until its first save.
			return string.IsNullOrEmpty(content.Filename);
		}

		public override bool IsNew(SymbolManagedObject selectedObject)
		{
			return IsNewSymbol(selectedObject);
		}

		public override SymbolManagedObject New()
		{
			MultiLangString name = new MultiLangString();
			name.SetTranslation("EN", string.Empty);
			var content = new SymbolContent()
			{
				Name = name,
				Filename = null,
				SymbolType = symbolType
			};

			var data = new SymbolData()
			{
				Content = content,
				ModelPointData = new ModelPointData(AnyObjectEditor.CreateTemporaryPoint())
			};

			return manager.Load(data);
		}

		public override EditorValidation Validate(SymbolManagedObject selectedObject, DataFields dataFields)
		{
			EditorValidation baseValidation = base.Validate(selectedObject, dataFields);
			if (baseValidation != EditorValidation.Valid)
				return baseValidation;

			// A symbol still at its placeholder point asks the user to place it.
			if (AnyObjectEditor.IsTemporaryPoint(selectedObject.Location))
			{
				return new EditorValidation("Set symbol position", "Click on the map to set symbol position");
			}
			return EditorValidation.Valid;
		}
	}
}
