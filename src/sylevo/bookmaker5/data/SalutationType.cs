/*
 * Salutation kinds, where None is 0 and the others use distinct bits 1, 2 and 4.
 */
namespace sylevo.bookmaker5.data
{
    public enum SalutationType
    {
        None=0,
        Mr=1,
        Ms=2,
        Company=4,
    }
}
