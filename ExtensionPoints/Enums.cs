using System;

namespace MEFEditor.ExtensionPoints
{
    /// <summary>
    /// Severity of a log entry; a higher value is more severe.
    /// </summary>
    public enum LogLevels
    {
        /// <summary>Informative message.</summary>
        Information,
        /// <summary>Something may be wrong.</summary>
        Warning,
        /// <summary>Something is wrong.</summary>
        Error
    }

    /// <summary>
    /// Accessibility of a type or method. <see cref="Public"/> is the default value, so a type
    /// or method whose access is not set counts as public.
    /// </summary>
    [Flags]
    public enum Access
    {
        /// <summary>Public access.</summary>
        Public = 0,
        /// <summary>Protected access.</summary>
        Protected = 1,
        /// <summary>Internal access.</summary>
        Internal = 2,
        /// <summary>Private access.</summary>
        Private = 4
    }

    /// <summary>
    /// Kind of change that a dependency reacts to.
    /// </summary>
    public enum DependencyType
    {
        /// <summary>No dependency.</summary>
        None,
        /// <summary>Changes of a source file.</summary>
        File,
        /// <summary>Changes of a declaration.</summary>
        Declaration,
        /// <summary>Changes of the code that a position requires.</summary>
        RequiredByPosition,
        /// <summary>Changes of an accessed type.</summary>
        TypeAccessDependency,
        /// <summary>Changes of the loaded extensions.</summary>
        Extension,
        /// <summary>Any change of an element.</summary>
        AllChanges,
        /// <summary>Changes of an element's body.</summary>
        BodyChanges,
        /// <summary>Removal of an element.</summary>
        Remove,
        /// <summary>Time stamp of the state without changes.</summary>
        zeroStateTime
    }

    /// <summary>
    /// Where an argument is added to an argument list, which decides where the separating
    /// comma goes. The names of each line are aliases of one value.
    /// </summary>
    public enum ArgumentKind
    {
        /// <summary>No comma is needed (the only argument).</summary>
        TR_I0_I1_I2,
        /// <summary>Alias of <see cref="TR_I0_I1_I2"/>.</summary>
        None = TR_I0_I1_I2,
        /// <summary>Alias of <see cref="TR_I0_I1_I2"/>.</summary>
        NearOnLeft = TR_I0_I1_I2,

        /// <summary>A comma goes before the argument (appended behind others).</summary>
        TR_I1,
        /// <summary>Alias of <see cref="TR_I1"/>.</summary>
        Comma = TR_I1,
        /// <summary>Alias of <see cref="TR_I1"/>.</summary>
        NearOnRight = TR_I1,

        /// <summary>A comma goes before the argument (behind a farther argument).</summary>
        TR_I2,
        /// <summary>Alias of <see cref="TR_I2"/>.</summary>
        FarOnRight = TR_I2,

        /// <summary>A comma goes after the argument (put before others).</summary>
        TR_I0,
        /// <summary>Alias of <see cref="TR_I0"/>.</summary>
        FarOnLeft = TR_I0
    }
}
