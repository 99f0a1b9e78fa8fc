/*
 * Declares a dropdown for choosing a replacement part. A DI factory builds it from suggested
 * replacements and all custom parts. It raises an event for a chosen option or for opening the
 * part designer.
 */
using System;
using Studio.UI;
using Studio.UI.Dropdown;
using Studio.UI.Utility;
using UnityEngine.UIElements;
using Zenject;

namespace Script.UI_Script.Toolkit.Views.LEGOSetImporter
{
	public interface IReplacePartsDropdown : ICustomDropdown
	{
		struct InitializationData
		{
			public PartItemData[] SuggestedReplacements { get; set; }
			public PartItemData[] AllCustomParts { get; set; }
		}

		public class Factory : PlaceholderFactory<InitializationData, IReplacePartsDropdown>
		{
		}

		event Action OpenPartDesigner;
		event Action<PartItemData> ReplacementOptionSelected;
	}
}
