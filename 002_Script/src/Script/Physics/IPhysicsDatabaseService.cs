using Zenject;
using System.Collections.Generic;

namespace Script.Physics
{
	/// <summary>
	/// An interface class for physics database service.
	/// When using the database service, first need to create an binding of <see cref="IPhysicsDatabaseService{TPhysics, TPhysicsFile}"/> in zenject. Note that the generic define could be either <see cref="PhysisDatabaseService{DataT, DataFileT}"/> or another child class.
	/// Then, call <see cref="IPhysicsDatabaseService{TPhysics, TPhysicsFile}.LoadCustomPhysics()"/> when needs to load latest database.
	/// Call <see cref="IPhysicsDatabaseService.IsPhysicsForModelLoaded(string)"/> to get whether need to load new database
	/// Call <see cref="IPhysicsDatabaseService{TPhysics, TPhysicsFile}.GetPhysicsListForModel(string)"/> to get database
	/// </summary>
	public interface IPhysicsDatabaseService : IInitializable
	{
		/// <summary>
		/// Whether currently loading items. This property should be set to true at the async begin of function <see cref="IPhysicsDatabaseService.IsPhysicsForModelLoaded(string)"/>, and set to false after the function finish.
		/// </summary>
		public bool IsLoadingItems { get; }

		/// <summary>
		/// Clears this instance.
		/// </summary>
		void Clear();

		/// <summary>
		/// Determines whether the physics is loaded for a particular model.
		/// </summary>
		/// <param name="modelFileName">Name of the model file.</param>
		/// <returns>whether physics is loaded</returns>
		bool IsPhysicsForModelLoaded(string modelFileName);
		
		/// <summary>
		/// Loads the custom physics.
		/// </summary>
		void LoadCustomPhysics();
		
		/// <summary>
		/// Load The custom physics with given file path.
		/// </summary>
		/// <param name="path">The path.</param>
		void LoadCustomPhysicsFrom(string path);
	}

	/// <summary>
	/// An interface class for physics database service.
	/// </summary>
	/// <typeparam name="TPhysics">The type of the physics.</typeparam>
	/// <typeparam name="TPhysicsFile">The type of the physics file.</typeparam>
	public interface IPhysicsDatabaseService<TPhysics, TPhysicsFile> : IPhysicsDatabaseService
	{
		/// <summary>
		/// Gets the physics list for model.
		/// </summary>
		/// <param name="modelFileName">Name of the model file.</param>
		List<TPhysics> GetPhysicsListForModel(string modelFileName);

		/// <summary>
		/// Updates the loaded physics.
		/// </summary>
		/// <param name="customPhysicsDic">The custom physics dictionary.</param>
		void UpdateLoadedFileCustomPhysics(Dictionary<string, TPhysicsFile> customPhysicsDic);
	}
}
