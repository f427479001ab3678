namespace Org.BouncyCastle.Utilities
{
    /**
     * Interface for memoable objects.
     */
    public interface IMemoable
    {
        /**
         * Return a clone of this object.
         *
         * @return a copy of this object.
         */
        IMemoable Copy();

        /**
         * Restore a copied object state into this object.
         * <p>
         * Implementations of this method <em>should</em> try to avoid or minimise memory allocation
         * to perform the reset.
         *
         * @param other an object originally {@link #copy() copied} from an object of the same type as this instance.
         * @throws ClassCastException if the provided object is not of the correct type.
         * @throws MemoableResetException if the <b>other</b> parameter is in some other way invalid.
         */
        void Reset(IMemoable other);
    }
}
