/*
 * Holds an amount of one currency, identified by a numeric id.
 */
namespace Galradex.Economy
{
    public class Currency
    {
        public int Amount { get; set; }
        public int Id { get; set; }
    }
}
