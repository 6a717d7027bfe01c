/*
 * Fetches the category list for one organization from the API for the mobile app. Each call first
 * makes AuthService load any stored session, then fails fast without a token. It sends the token
 * on the request itself and turns a 401 into UnauthorizedAccessException so callers can send the
 * user back to login.
 */
using System.Net.Http.Json;
using Microsoft.Extensions.Logging;
using munificence.MoblieApp.Dtos;

namespace munificence.MoblieApp.Services;

public class CategoryApiClient
{
    private readonly HttpClient _httpClient;
    private readonly ILogger<CategoryApiClient> _logger;
    private readonly AuthService _authService;

    public CategoryApiClient(HttpClient httpClient, ILogger<CategoryApiClient> logger, AuthService authService)
    {
        _httpClient = httpClient;
        _logger = logger;
        _authService = authService;
    }

    public async Task<List<CategoryDto>> GetByOrganizationAsync(int orgId)
    {
        try
        {
            // Ensure authentication is initialized and token is loaded
            await _authService.InitializeAsync();

            // Get the token to explicitly set it on this request
            var token = _authService.GetToken();

            if (string.IsNullOrEmpty(token))
            {
                _logger.LogWarning("No authentication token available");
                // This throw is caught by the first catch below and rethrown unlogged.
                throw new UnauthorizedAccessException("User is not authenticated. Please log in again.");
            }

            var url = $"/api/category/ByOrganization/{orgId}";
            _logger.LogInformation("Calling GET {Url} with token", url);

            // Explicitly set the authorization header on this request to ensure it's included
            using var request = new HttpRequestMessage(HttpMethod.Get, url);
            // A header on the request itself does not depend on what this HttpClient holds in its
            // default headers.
            request.Headers.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", token);

            var response = await _httpClient.SendAsync(request);

            if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized)
            {
                _logger.LogWarning("Received 401 Unauthorized - token may be invalid or expired");
                throw new UnauthorizedAccessException("Authentication failed. Please log in again.");
            }

            // Any other non-success status throws HttpRequestException here, which the general
            // catch logs with the organization id and rethrows.
            response.EnsureSuccessStatusCode();

            var result = await response.Content.ReadFromJsonAsync<List<CategoryDto>>();
            // A JSON null body becomes an empty list, so callers never receive null.
            return result ?? new List<CategoryDto>();
        }
        catch (UnauthorizedAccessException)
        {
            // Auth failures pass through without the error log, keeping them apart from transport
            // or server faults.
            throw;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error fetching categories for organization {OrgId}", orgId);
            throw;
        }
    }
}
