/*
 * Holds an engine Component and, on each assignment, casts it to T and exposes the result as
 * Reference. It then asserts the cast succeeded, so a null or wrongly typed component fails the
 * assertion.
 */
namespace Game.Scripts
{
    using Ixtarex.Engine;

    public class ReferenceContainer<T> where T : class
    {
        private Component component;

        public Component Component
        {
            get => this.component;
            set
            {
                this.component = value;
                this.Reference = this.component as T;
                this.AssertReferenceValidity();
            }
        }

        public T Reference
        {
            get; private set;
        }

        private void AssertReferenceValidity()
        {
            Assert.IsTrue(this.Reference != null, "Reference is invalid", "ReferenceContainer");
        }
    }
}
