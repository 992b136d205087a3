namespace MEFEditor.ExtensionPoints
{
    /// <summary>
    /// Transformations that edit the code. Each one writes its change through the positions'
    /// <see cref="ILanguageDefinition"/> (committed by <see cref="ILanguageDefinition.Flush"/>)
    /// and maps the code before it to the code after it. Given positions and lines are those of
    /// the code after <c>origTransformation</c>, i.e. already mapped through it.
    /// </summary>
    public static class StandardTransformations
    {
        /// <summary>
        /// Inserts the data (a code fragment of the position's language) at the position.
        /// </summary>
        public static IEditTransformation Write(IPosition position, IEditTransformation origTransformation, object data)
        {
            return new WriteTransformation(position, origTransformation, data);
        }

        /// <summary>
        /// Removes the code between the positions.
        /// </summary>
        public static IEditTransformation Remove(IPosition from, IPosition to, IEditTransformation origTransformation)
        {
            return new RemoveTransformation(from, to, origTransformation);
        }

        /// <summary>
        /// Moves the code of <paramref name="shiftedLine"/> behind the end of <paramref name="behindLine"/>.
        /// </summary>
        public static IEditTransformation GetShifting(IInterpretedLine shiftedLine, IInterpretedLine behindLine, IEditTransformation origTransformation)
        {
            return new ShiftingTransformation(shiftedLine, behindLine, origTransformation);
        }
    }
}
