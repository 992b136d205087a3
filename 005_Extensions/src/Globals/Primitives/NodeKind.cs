/*
 * Defines the int-backed set of kinds that a code node reports through its Kind property.
 */
namespace Extensions.Globals.Primitives
{
    /// <summary>
    /// A node kind enumeration
    /// </summary>
    enum NodeKind : int
    {
        /// <summary>
        /// Later members count up from this zero, so conversion has the value 17.
        /// </summary>
        declaration = 0,
        assign,
        fReturn,
        prefixOp,
        binOp,
        postOp,
        fCall,
        variable,
        argument,
        staticClass,
        value,
        thisObj,
        cCall,
        condBlock,
        forBlock,
        switchBlock,
        keyword,
        conversion
    }
}
