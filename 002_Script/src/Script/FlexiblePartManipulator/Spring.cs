namespace Script.FlexiblePartManipulator
{
    /// <summary>
    /// Joins two masses and pulls them back to RestLength apart.
    /// </summary>
    public class Spring
    {
        public Spring(int massIndexA, int massIndexB, float springConstant, float restLength)
        {
            MassIndexA = massIndexA;
            MassIndexB = massIndexB;
            SpringConstant = springConstant;
            RestLength = restLength;
        }

        public int MassIndexA { get; }

        public int MassIndexB { get; }

        public float SpringConstant { get; }

        public float RestLength { get; }
    }
}
