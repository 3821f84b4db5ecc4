/*
 * Pairs a progress value with its maximum, both set only by the constructor.
 */
namespace MisaZo.Types
{
    public class NumericProgress
    {
        public NumericProgress(int value, int maximum)
        {
            Value = value;
            Maximum = maximum;
        }

        public int Value { get; private set; }
        public int Maximum { get; private set; }
    }
}
