/*
 * Zenject placeholder factory that creates the upload dialog with its dependencies injected.
 */
using Zenject;

public class UploadToMyModelsDialog_Factory : PlaceholderFactory<UploadToMyModelsDialog>
{
}
