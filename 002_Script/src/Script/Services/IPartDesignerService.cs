/*
 * Opens the part designer through one parameterless method.
 */
namespace Script.Services
{
	public interface IPartDesignerService
	{
		void OpenPartDesigner();
	}
}
