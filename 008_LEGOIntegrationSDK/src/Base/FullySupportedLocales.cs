/*
 * Holds an editor-created Unity asset listing locale strings, which designers fill in the
 * Inspector in language_country form.
 */
using System.Collections.Generic;
using UnityEngine;

namespace LEGO.IntegrationSDK.Base
{
	[CreateAssetMenu(menuName = "LEGO/Fully Supported Locale List")]
	public class FullySupportedLocales : ScriptableObject
	{
		[Tooltip("Make sure these are in lg_co format. Ex: en_us, en_gb, es_es, pt_br, etc")]
		public List<string> supportedLocales;

	}
}
