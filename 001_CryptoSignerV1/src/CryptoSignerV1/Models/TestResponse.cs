/*
 * Response model whose constructor sets result to OK for every instance.
 */
namespace CryptoSignerV1.Models
{
    public class TestResponse
    {
        public string result { get; set; }
        public TestResponse()
        {
            this.result = "OK";
        }
    }
}
