/*
 * Activity record for replacing a selection of bricks with one target brick name, storing how many
 * bricks were selected.
 */
namespace Script.ActivityTracking.Replace
{
    public class ReplaceBricks : ActivityData
    {
        public string ToBrickName { get; set; }

        public int NumberOfSelectedBricks { get; set; }

        public ReplaceBricks(string toBrickName, int numberOfSelectedBricks)
        {
            ToBrickName = toBrickName;
            NumberOfSelectedBricks = numberOfSelectedBricks;
        }
    }
}
