/*
 * Contract for loaders that read a model file and pass the result to a callback, with a Zenject
 * factory that builds each loader from its path and callback.
 */
using Zenject;
using System;

namespace Script.Supports
{
	public interface ILDrawFileLoader
	{
		void DoWork();
		void Terminate();
		public struct InitializationData
		{
			public string Path { get; set; }
			public Action<LDrawFile> Callback { get; set; }
		}
		public class Factory : PlaceholderFactory<ILDrawFileLoader.InitializationData, ILDrawFileLoader> { }
	}
}
