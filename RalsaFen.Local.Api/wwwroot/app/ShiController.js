// The Wi module's controller of an app's page (Wi/Form): Getform(tag) loads the app for the breadcrumb.
angular.module('wiApp').controller('shiController', ['$scope', 'shiService', function ($scope, shiService) {
    $scope.listing = false;
    $scope.isLoading = false;
    $scope.success = true;

    $scope.Getform = function (tag) {
        $scope.isLoading = true;
        shiService.getForm(tag).then(function (response) {
            $scope.success = response.data.Success;
            if ($scope.success) {
                $scope.SelCateg = response.data.Result.category;
                $scope.tag = response.data.Result.tag;
            }
        }, function () {
            $scope.success = false;
        }).finally(function () {
            $scope.isLoading = false;
        });
    };
}]);
