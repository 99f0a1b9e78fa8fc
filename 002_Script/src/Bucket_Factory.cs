/*
 * Zenject factory whose Create supplies the Bucket instances that the palette database builds
 * palettes from.
 */
using Zenject;

public class Bucket_Factory : PlaceholderFactory<Bucket>
{

}
