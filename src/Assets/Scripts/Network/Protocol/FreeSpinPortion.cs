/*
 * FreeSpinPortion pairs a string id with a FreeSpinData record of counts, win multiplier, level
 * name, bet index, total win, stickers and two flags. Both types can be built empty or through a
 * constructor that fills them.
 */
namespace Assets.Scripts.Network.Protocol
{
    public class FreeSpinPortion
    {
        public string id;
        public FreeSpinData value;

        /// <summary>
        /// Declaring the two-argument constructor removes C#'s implicit parameterless one, so this
        /// one is needed by any code that creates the object with no arguments.
        /// </summary>
        public FreeSpinPortion()
        {
        }

        public FreeSpinPortion(string id, FreeSpinData value)
        {
            this.id = id;
            this.value = value;
        }
    }

    public class FreeSpinData
    {
        public int currentCount;
        public int totalCount;
        public float winMultiplier;
        public string levelName;
        public int betIndex;
        public float totalWin;
        public string stickers;
        public bool retriggered;
        public bool unretrigger;

        public FreeSpinData()
        {
        }

        /// <summary>
        /// Sets seven fields and leaves retriggered and unretrigger false. The argument order
        /// differs from the field order: win goes to totalWin and max to totalCount. For example,
        /// the arguments 3, 10, 250, 2 give currentCount 3, totalCount 10, totalWin 250 and
        /// winMultiplier 2.
        /// </summary>
        public FreeSpinData(int current, int max, float win, float winMult, string stickers, string levelName, int betIndx)
        {
            currentCount = current;
            totalCount = max;
            totalWin = win;
            winMultiplier = winMult;
            this.levelName = levelName;
            betIndex = betIndx;
            this.stickers = stickers;
        }
    }
}
