/*
 * Four arithmetic operators numbered 1 to 4, with None at 0.
 */
namespace QUASADEX.Interfaces
{

public enum ArithmeticOperatorIdentifier
{
    None           = 0,
    Addition       = 1,
    Subtraction    = 2,
    Multiplication = 3,
    Division       = 4
}
}
