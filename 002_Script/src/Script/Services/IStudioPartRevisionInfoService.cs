using System.Collections.Generic;
using UnityEngine;

namespace Script.Services
{
	/// <summary>
	/// Gives part transforms for each part database version.
	/// </summary>
	public interface IStudioPartRevisionInfoService
	{
		/// <summary>
		/// Gets the part transform dictionary for a corresponding partDBVersion. If partDBVersion is  -1, it returns transform for current local partDB version.
		/// </summary>
		/// <param name="partDBVersion">The part database version.</param>
		/// <returns><see cref="UnityEngine.Matrix4x4"/></returns>
		public Dictionary<string, Matrix4x4> GetTransformDictionary(int partDBVersion);

		/// <summary>
		/// Initializes the database, only called once during startup.
		/// </summary>
		void Initialize();
	}
}
