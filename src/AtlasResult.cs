/*
 * Records the outcome of an HTTP call as an editor validation: the title and error message go to
 * the base, Data gathers the method, URL, sent JSON and response text, and HttpStatus holds the
 * code. ToString appends Data after the base text.
 */
using System;

public class AtlasResult : ObjectEditors.EditorValidation {
	public string Data { get; set; }
	public string Id { get; set; }
	public int? HttpStatus { get; set; }

	public bool IsUnauthorized {
		get {
			return HttpStatus == 401 && HttpStatus.HasValue;
		}
	}

	public AtlasResult (string title, string errorMessage, string data = null) : base(title, errorMessage) {
		Data = data;
	}

	public void SetData (HTTP.Request request, string sentJson = null) {
		this.Data = request.method + " " + request.uri.AbsoluteUri;
		
		if (sentJson != null) {
			Data += Environment.NewLine + "Request: " + Environment.NewLine + sentJson;
		}
		
		if (request.response != null) {
			HttpStatus = request.response.status;
			if (request.response.Text != null) {
				Data += Environment.NewLine + "Response: " + Environment.NewLine + request.response.Text;
			}
		}
	}

	public void SetHttpStatus (string status) {
		int res;
		string[] parts = status.Split(' ');
		// For "HTTP/1.1 401 Unauthorized" the second token gives 401; a token that is not a number
		// leaves HttpStatus as it was.
		if (int.TryParse(parts[1], out res)) { 
			HttpStatus = res;
		}
	}

	public override String ToString () {
		string res = base.ToString();
		if (this.Data != null) {
			res += Environment.NewLine + Data;
		}
		return res;
	}
	
	public static readonly AtlasResult Ok = new AtlasResult(null, null, null);
}
