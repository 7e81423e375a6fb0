namespace Briremex.Api.Features.Demo;

public class DemoSeeder
{
}
