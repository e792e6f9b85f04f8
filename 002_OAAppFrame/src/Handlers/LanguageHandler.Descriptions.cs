namespace OAAppFrame.Handlers
{
    public partial class LanguageHandler
    {
        public partial class C_AllText
        {
            /// <summary>
            /// The group of description texts; it holds no texts yet.
            /// </summary>
            public class C_Descriptions
            {
            }
        }
    }
}
