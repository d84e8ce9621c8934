using Xunit;
public class SmokeTest { [Fact] public void Runs() { Assert.Equal("1.4.0", MelmeDex.ALRELORFwUpdate.BuildInFwVer); } }
