/*
 * Names the two logical operators, And and Or.
 */
namespace MisaZo.Enums;

public enum LogicalOperator
{
    And,
    Or
}
