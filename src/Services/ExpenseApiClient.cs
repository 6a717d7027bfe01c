/*
 * Wraps the backend's expense endpoints for the mobile app: listing, fetching one, creating,
 * uploading a receipt file and requesting receipt data extraction. Each public method awaits
 * AuthService.InitializeAsync, reads the token, refuses to send anything when it is null or empty,
 * then puts it as a Bearer header on its own HttpRequestMessage. A 401 reply becomes
 * UnauthorizedAccessException, which every method lets escape unchanged. Other failures are
 * logged; the read and create methods rethrow them, while upload and extraction fold them into a
 * result object with Success false.
 */
using Microsoft.Extensions.Logging;
using munificence.Shared.Dtos;
using System.Net.Http.Json;

namespace munificence.MoblieApp.Services;

public class ExpenseApiClient
{
    /// <summary>
    /// Every request uses a relative path such as /api/expense, so this client needs a BaseAddress
    /// from whoever builds it; SendAsync rejects a relative URI without one.
    /// </summary>
    private readonly HttpClient _httpClient;
    private readonly ILogger<ExpenseApiClient> _logger;
    /// <summary>
    /// Token source for every method; each method awaits InitializeAsync before GetToken, so within
    /// this class the token is never read before initialization.
    /// </summary>
    private readonly AuthService _authService;

    public ExpenseApiClient(
        HttpClient httpClient,
        ILogger<ExpenseApiClient> logger,
        AuthService authService)
    {
        _httpClient = httpClient;
        _logger = logger;
        _authService = authService;
    }

    /// <summary>
    /// Returns the expenses matching the optional filters; an orgId of zero or less and a null
    /// status each mean that filter is left out.
    /// </summary>
    public async Task<List<ExpenseDto>> GetAllAsync(int orgId = 0, munificence.Shared.Data.ExpenseStatus? status = null)
    {
        try
        {
            // Ensure auth service is initialized before getting token
            await _authService.InitializeAsync();
            var token = _authService.GetToken();
            // Checked before the request is built, so a missing token causes no network call at
            // all.
            if (string.IsNullOrEmpty(token))
            {
                _logger.LogWarning("No authentication token available");
                throw new UnauthorizedAccessException("User is not authenticated. Please log in again.");
            }

            // Only the token's length is logged, never the token itself.
            _logger.LogDebug("Retrieved token, length: {TokenLength}", 
                token?.Length ?? 0);

            // Build query string with filters
            var queryParams = new List<string>();
            if (orgId > 0)
                queryParams.Add($"orgId={orgId}");
            if (status.HasValue)
                queryParams.Add($"status={(int)status.Value}");
            // Example: orgId 5 with no status gives "?orgId=5", so the URL is
            // /api/expense?orgId=5; with neither filter the query string is empty and the URL is
            // plain /api/expense.
            var queryString = queryParams.Any() ? "?" + string.Join("&", queryParams) : "";
            var requestUrl = $"/api/expense{queryString}";

            _logger.LogInformation("Calling GET {Url} with token", requestUrl);
            var request = new HttpRequestMessage(HttpMethod.Get, requestUrl);
            // The header is set on this request rather than on the shared HttpClient, so the token
            // read just above is the one sent.
            request.Headers.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", token);
            _logger.LogDebug("Authorization header set: {HasAuth}", request.Headers.Authorization != null);

            var response = await _httpClient.SendAsync(request);

            // Handle authentication errors
            if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized)
            {
                // Tested before EnsureSuccessStatusCode so a 401 surfaces as
                // UnauthorizedAccessException instead of HttpRequestException.
                _logger.LogWarning("Received 401 Unauthorized - token may be invalid or expired");
                throw new UnauthorizedAccessException("Authentication failed. Please log in again.");
            }

            response.EnsureSuccessStatusCode();
            // A JSON null body yields an empty list, so callers never get null here.
            return await response.Content.ReadFromJsonAsync<List<ExpenseDto>>() ?? new List<ExpenseDto>();
        }
        catch (UnauthorizedAccessException)
        {
            throw; // Re-throw auth errors as-is
        }
        catch (Exception ex)
        {
            // Any other failure, such as a network error, a non-success status or unreadable JSON,
            // is logged and rethrown for the caller to handle.
            _logger.LogError(ex, "Error fetching expenses from API");
            throw;
        }
    }

    /// <summary>
    /// Returns null when the server answers 404, otherwise the deserialized expense.
    /// </summary>
    public async Task<ExpenseDto?> GetByIdAsync(int id)
    {
        try
        {
            await _authService.InitializeAsync();
            var token = _authService.GetToken();
            if (string.IsNullOrEmpty(token))
            {
                _logger.LogWarning("No authentication token available");
                throw new UnauthorizedAccessException("User is not authenticated. Please log in again.");
            }

            var requestUrl = $"/api/expense/{id}";
            _logger.LogInformation("Calling GET {Url} with token", requestUrl);
            var request = new HttpRequestMessage(HttpMethod.Get, requestUrl);
            request.Headers.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", token);
            
            var response = await _httpClient.SendAsync(request);

            // Handle 404 - expense not found
            if (response.StatusCode == System.Net.HttpStatusCode.NotFound)
            {
                // 404 is tested before the 401 check and EnsureSuccessStatusCode, so a missing id
                // is an ordinary null result rather than an exception.
                return null;
            }

            // Handle authentication errors
            if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized)
            {
                _logger.LogWarning("Received 401 Unauthorized - token may be invalid or expired");
                throw new UnauthorizedAccessException("Authentication failed. Please log in again.");
            }

            response.EnsureSuccessStatusCode();
            // Can also be null if the success body is JSON null.
            return await response.Content.ReadFromJsonAsync<ExpenseDto>();
        }
        catch (UnauthorizedAccessException)
        {
            throw; // Re-throw auth errors as-is
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error fetching expense {ExpenseId} from API", id);
            throw;
        }
    }

    /// <summary>
    /// Sends the DTO as JSON and returns the expense from the response body, null only when that
    /// body is JSON null.
    /// </summary>
    public async Task<ExpenseDto?> CreateAsync(ExpenseCreateDto expense)
    {
        try
        {
            await _authService.InitializeAsync();
            var token = _authService.GetToken();
            if (string.IsNullOrEmpty(token))
            {
                _logger.LogWarning("No authentication token available");
                throw new UnauthorizedAccessException("User is not authenticated. Please log in again.");
            }

            var requestUrl = "/api/expense";
            _logger.LogInformation("Calling POST {Url} with token", requestUrl);
            var request = new HttpRequestMessage(HttpMethod.Post, requestUrl);
            request.Headers.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", token);
            request.Content = JsonContent.Create(expense);
            
            var response = await _httpClient.SendAsync(request);

            // Handle authentication errors
            if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized)
            {
                _logger.LogWarning("Received 401 Unauthorized - token may be invalid or expired");
                throw new UnauthorizedAccessException("Authentication failed. Please log in again.");
            }

            response.EnsureSuccessStatusCode();
            return await response.Content.ReadFromJsonAsync<ExpenseDto>();
        }
        catch (UnauthorizedAccessException)
        {
            throw; // Re-throw auth errors as-is
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error creating expense");
            throw;
        }
    }

    /// <summary>
    /// Posts the file as multipart form data and reports the outcome in a ReceiptUploadResultDto;
    /// only authentication failures escape as exceptions, all others become Success false with a
    /// message.
    /// </summary>
    public async Task<ReceiptUploadResultDto> UploadReceiptAsync(Stream fileStream, string fileName, string contentType)
    {
        try
        {
            await _authService.InitializeAsync();
            var token = _authService.GetToken();
            if (string.IsNullOrEmpty(token))
            {
                _logger.LogWarning("No authentication token available");
                throw new UnauthorizedAccessException("User is not authenticated. Please log in again.");
            }

            var requestUrl = "/api/expense/uploadReceipt";
            _logger.LogInformation("Calling POST {Url} with token for file {FileName}", requestUrl, fileName);

            // The multipart content is disposed when the method exits, together with the stream
            // part added to it.
            using var content = new MultipartFormDataContent();
            var streamContent = new StreamContent(fileStream);
            streamContent.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue(contentType);
            
            // The part is named "file" and carries fileName as its file name in the part's
            // Content-Disposition header.
            content.Add(streamContent, "file", fileName);
            
            var request = new HttpRequestMessage(HttpMethod.Post, requestUrl)
            {
                Headers = { Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", token) },
                Content = content
            };
            
            var response = await _httpClient.SendAsync(request);

            // Handle authentication errors
            if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized)
            {
                _logger.LogWarning("Received 401 Unauthorized - token may be invalid or expired");
                throw new UnauthorizedAccessException("Authentication failed. Please log in again.");
            }

            response.EnsureSuccessStatusCode();
            
            // Read into the private reply shape below; ReadFromJsonAsync uses web defaults, so
            // camelCase property names match.
            var uploadResponse = await response.Content.ReadFromJsonAsync<ReceiptUploadResponse>();
            if (uploadResponse != null)
            {
                // A missing Url becomes an empty string, and a missing OriginalFileName falls back
                // to the name passed in.
                return new ReceiptUploadResultDto
                {
                    Success = true,
                    Url = uploadResponse.Url ?? string.Empty,
                    OriginalFileName = uploadResponse.OriginalFileName ?? fileName,
                    IsImage = uploadResponse.IsImage
                };
            }
            
            // Reached when the success body is JSON null.
            return new ReceiptUploadResultDto { Success = false, ErrorMessage = "Failed to parse upload response" };
        }
        catch (UnauthorizedAccessException)
        {
            throw; // Re-throw auth errors as-is
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error uploading receipt {FileName}", fileName);
            // Unlike the read methods, the error is not rethrown; its message is handed back in
            // the result.
            return new ReceiptUploadResultDto { Success = false, ErrorMessage = ex.Message };
        }
    }

    /// <summary>
    /// Asks the server to extract fields from an uploaded receipt; returns null only when the
    /// success body is JSON null, and a Success false DTO for 400 or any non-auth failure.
    /// </summary>
    public async Task<munificence.MoblieApp.Dtos.ReceiptExtractionResponseDto?> ExtractReceiptDataAsync(munificence.MoblieApp.Dtos.ReceiptExtractionRequestDto request)
    {
        try
        {
            await _authService.InitializeAsync();
            var token = _authService.GetToken();
            if (string.IsNullOrEmpty(token))
            {
                _logger.LogWarning("No authentication token available");
                throw new UnauthorizedAccessException("User is not authenticated. Please log in again.");
            }

            var requestUrl = "/api/expense/extractReceiptData";
            _logger.LogInformation("Calling POST {Url} with token for file {FileName}", requestUrl, request.ReceiptFileName);

            var httpRequest = new HttpRequestMessage(HttpMethod.Post, requestUrl);
            httpRequest.Headers.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", token);
            httpRequest.Content = JsonContent.Create(request);
            
            var response = await _httpClient.SendAsync(httpRequest);

            // Handle authentication errors
            if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized)
            {
                _logger.LogWarning("Received 401 Unauthorized - token may be invalid or expired");
                throw new UnauthorizedAccessException("Authentication failed. Please log in again.");
            }

            // Handle bad request (failed extraction)
            if (response.StatusCode == System.Net.HttpStatusCode.BadRequest)
            {
                // A 400 means the extraction itself failed; the server's body goes only to the
                // log, while the caller gets a fixed message.
                var errorContent = await response.Content.ReadAsStringAsync();
                _logger.LogWarning("Receipt extraction failed: {Error}", errorContent);
                return new munificence.MoblieApp.Dtos.ReceiptExtractionResponseDto 
                { 
                    Success = false, 
                    ErrorMessage = "Failed to extract receipt data" 
                };
            }

            response.EnsureSuccessStatusCode();
            return await response.Content.ReadFromJsonAsync<munificence.MoblieApp.Dtos.ReceiptExtractionResponseDto>();
        }
        catch (UnauthorizedAccessException)
        {
            throw; // Re-throw auth errors as-is
        }
        catch (Exception ex)
        {
            // The file name from the request is logged with the error, and the exception's message
            // is returned as ErrorMessage.
            _logger.LogError(ex, "Error extracting receipt data for {FileName}", request.ReceiptFileName);
            return new munificence.MoblieApp.Dtos.ReceiptExtractionResponseDto 
            { 
                Success = false, 
                ErrorMessage = ex.Message 
            };
        }
    }

    // Response class for upload
    private class ReceiptUploadResponse
    {
        /// <summary>
        /// Shape of the upload endpoint's JSON reply; its null strings are replaced when it is
        /// mapped into ReceiptUploadResultDto.
        /// </summary>
        public string? Url { get; set; }
        public string? OriginalFileName { get; set; }
        public bool IsImage { get; set; }
    }
}
