// Stand-in for the Autofill asset (editor tool that fills component references in the Inspector): its attributes, which do nothing at run time.
using System;

namespace Autofill
{
    [AttributeUsage(AttributeTargets.Field)]
    public class AutofillAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public class AutofillOptionalAttribute : Attribute { }
}

namespace Autofill.Runtime { internal static class NamespaceAnchor { } }
