/*
 * Checks Condition.IsConditionGood on country expressions built with ',', '+', '!' and brackets,
 * each against a single country code.
 */
using Launcher.Utils;

namespace Launcher.Tests;

public class ConditionTests
{
    [Theory]
    [InlineData("kr,jp+!tw", "jp", true)]
    [InlineData("kr+(jp),tw", "tw", true)]
    [InlineData("kr+!jp,tw", "tw", true)]
    [InlineData("!(kr,jp)", "kr", false)]
    public void ConditionFoldsLeftToRightWithBracketsAsOperands(string condition, string country, bool expected)
    {
        Assert.Equal(expected, Condition.IsConditionGood(condition, country));
    }
}
