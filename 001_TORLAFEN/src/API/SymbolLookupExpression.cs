/*
 * Links criteria to a further criteria through an operator, forming the chain that ContractFilter
 * walks recursively. It converts both ways. From the wire form, the operand is rebuilt with Core
 * lookups. Back to the wire form, the work is delegated to the operand's own Serialize, so
 * RightOperand must be non-null there.
 */
using System;

namespace TORLAFEN.API
{
  public class SymbolLookupExpression : MarshalByRefObject
  {
    public SymbolLookupExpression(Data.SymbolLookupOperator Operator, SimpleSymbolLookupCriteria rightOperand)
    {
      this.Operator = Operator;
      RightOperand = rightOperand;
    }

    internal SymbolLookupExpression(Data.SymbolLookupExpression expression, Core core)
    {
      Operator = expression.Operator;
      RightOperand = new SimpleSymbolLookupCriteria(expression.Operand, core);
    }

    public Data.SymbolLookupOperator Operator { get; private set; }

    public SimpleSymbolLookupCriteria RightOperand { get; private set; }

    internal Data.SymbolLookupExpression Serialize()
    {
      var result = new Data.SymbolLookupExpression
                     {
                       Operand = RightOperand.Serialize(),
                       Operator = Operator
                     };
      return result;
    }
  }
}
