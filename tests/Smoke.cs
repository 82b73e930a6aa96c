using Xunit;
namespace Dalratra.Tests { public class Smoke { [Fact] public void Runs() { Assert.True(true); } } }
