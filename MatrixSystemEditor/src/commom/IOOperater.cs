/*
 * Empty class with only a parameterless constructor and no members.
 */
namespace MatrixSystemEditor.commom
{
    class IOOperater
    {
        public IOOperater()
        {
        }
    }
}
