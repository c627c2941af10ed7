/*
 * Tests PseudoStack: Push adds on top, Pop and Peek read the top and return null when empty,
 * Pop(0) takes the bottom item, and PopFirst removes the occurrence nearest the top.
 */
using Xunit;

public class PseudoStackTests
{
	[Fact]
	public void PopsFromTheTopAndPopFirstRemovesTheOccurrenceNearestTheTop()
	{
		var stack = new PseudoStack<string>();
		stack.Push("a");
		stack.Push("b");
		stack.Push("a");
		stack.Push("c");

		Assert.Equal("c", stack.Peek());
		// From a, b, a, c the upper a is removed, leaving a, b, c, which ToArray lists bottom
		// first.
		Assert.True(stack.PopFirst("a"));
		Assert.Equal(new[] { "a", "b", "c" }, stack.ToArray());
		Assert.Equal("c", stack.Pop());
		Assert.Equal("a", stack.Pop(0));
		Assert.Equal("b", stack.Pop());
		Assert.Null(stack.Pop());
		Assert.Null(stack.Peek());
		Assert.False(stack.PopFirst("a"));
	}
}
