using System.CodeDom.Compiler;

namespace TorroVel.Core
{
    [GeneratedCode("Xamarin.Android.Build.Tasks", "13.0.0.73")]
    public class Resource
    {
        static Resource()
        {
            Android.Runtime.ResourceIdManager.UpdateIdValues();
        }

        public Resource()
        {}

        public class Attribute
        {
            static Attribute()
            {
                Android.Runtime.ResourceIdManager.UpdateIdValues();
            }

            private Attribute()
            {}
        }

        public class String
        {
            // aapt resource value: 0x7f010000
            public static int library_name = 2130771968;
            static String()
            {
                Android.Runtime.ResourceIdManager.UpdateIdValues();
            }

            private String()
            {}
        }
    }
}
